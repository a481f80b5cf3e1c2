namespace RestaurantApp.Model
{
    /// <summary>
    /// Common base of the model and cart classes.
    /// </summary>
    public class GenericObject
    {
    }
}
