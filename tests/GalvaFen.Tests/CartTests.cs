using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The order total the cart sends and shows, as lines come and go.
    /// </summary>
    public class CartTests : ServerTest
    {
        [Fact]
        public void Remove_TakesTheLineAndTheLinesLinkedToIt_OutOfTheTotal()
        {
            var cart = new Cart(1, NewManager());
            cart.Add(Product(10), 7.50m);
            cart.Add(Product(11), 2.00m);
            cart.Add(Product(12), 1.80m);
            var burger = cart.Lines[0];
            // Fries added along with the burger go with it.
            cart.Lines[1].LinkedLineId = burger.Id;
            Assert.Equal(11.30m, cart.Total);

            cart.Remove(cart.Lines[2]);
            Assert.Equal(9.50m, cart.Total);

            cart.Remove(burger, removeLinkedLines: true);
            Assert.Empty(cart.Lines);
            Assert.Equal(0m, cart.Total);
        }

        private static SectionProductObject Product(long id)
        {
            return new SectionProductObject
            {
                product = new SectionProduct { ProductID = id },
                productStore = new SectionProductStore { ProductID = id, StoreID = 1 },
            };
        }
    }
}
