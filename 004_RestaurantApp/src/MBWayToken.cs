namespace RestaurantApp {
    /// <summary>
    /// MB WAY Token file.
    /// </summary>
    public class MBWayToken {
	    public string Token { get; set; }
	    public decimal NewTotal { get; set; }
	    public string Description { get; set; }

    }
}
