/*
 * Tests rating a product through a Manager, and looking restaurants up on outside rating and map
 * services. Each class derives from ServerTest, whose constructor resets the test API server to
 * its seed, so every test starts from the same ratings, places and geocodes. The rating test
 * registers a fresh client, then rates, re-rates and unrates one product, checking the overall
 * after each step. The other tests call the static lookups and compare the results with the seeded
 * places.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using RestaurantApp.ExternalRatings;
using RestaurantApp.GoogleMapPlaceAPI;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Ratings on the platform, through a Manager built as the app builds it; the seed holds two
    /// ratings of product 501 by its other clients (5 and 2).
    /// </summary>
    public class RatingTests : ServerTest
    {
        [Fact]
        public void RatingAProduct_ChangesItsOverall_UntilTheRatingIsTakenBack()
        {
            // A client just registered has given no rating.
            var manager = NewManager();
            // Registration must succeed before any rating, because the later GetUserRatings calls
            // read back the ratings this client makes.
            Assert.Equal(UserLogin.UserRegisterResult.OK, manager.UserRegister("ana.silva", "Segredo1", "Ana Silva", UserProfile.SexEnum.Female, null, "ana.silva@example.com"));
            Assert.Empty(manager.GetUserRatings());
            // The dish needs only the product ID and the manager, and its rating calls go through
            // _manager for product 501.
            var dish = new SectionProductObject { product = new SectionProduct { ProductID = 501 }, _manager = manager };

            Assert.True(dish.RateProductSimple(5, "Voltarei.", "Muito bom"));
            var overall = dish.GetRatingsOverall();
            // With the seed's 5 and 2, a new 5 gives (5 + 2 + 5) / 3 = 4 over 3 votes.
            Assert.Equal((4m, 3), (overall.AverageRating, overall.TotalVotes));

            // Rating again, by criteria, takes the place of the first rating.
            Assert.True(dish.RateProduct(new List<Rate> { new Rate { Name = "Comida", Value = 4 }, new Rate { Name = "Serviço", Value = 2 } }, "Serviço lento."));
            // Single proves that the criteria rating replaced the first rating rather than adding
            // a second one.
            var mine = Assert.Single(manager.GetUserRatings());
            // Its value is the mean of the criteria, (4 + 2) / 2 = 3, and the criteria keep their
            // order, so index 1 is the second one given.
            Assert.Equal((501L, 3m, "Serviço lento.", "Serviço"), (mine.ID, mine.Value, mine.Comment, mine.Rates[1].Name));
            Assert.Equal(3, Rating.GetRatings(manager, 2, 501).Count);
            // The overall is now (5 + 2 + 3) / 3 = 3.333..., which comes back rounded to two
            // places as 3.33.
            Assert.Equal(3.33m, Rating.GetRatingsOverall(manager, 2, 501).AverageRating);

            Assert.True(dish.UnrateProduct());
            // With the client's rating gone, only the seed's remain: (5 + 2) / 2 = 3.5 over 2
            // votes.
            Assert.Equal((3.5m, 2), (Rating.GetRatingsOverall(manager, 2, 501).AverageRating, Rating.GetRatingsOverall(manager, 2, 501).TotalVotes));
            Assert.Empty(manager.GetUserRatings());
            // Unrating when there is no rating left returns false rather than succeeding twice.
            Assert.False(dish.UnrateProduct());
        }
    }

    /// <summary>
    /// The restaurant looked up on the five rating services, against their stand-ins' seeded places.
    /// </summary>
    public class ExternalRatingsTests : ServerTest
    {
        /// <summary>
        /// Alfama's position; the second test also looks up the Ribeira name near it.
        /// </summary>
        const double AlfamaLat = 38.7116, AlfamaLng = -9.1284;

        [Fact]
        public async Task ARestaurant_IsFoundOnEachServiceThatListsIt_WithThatServicesRatingAndReviews()
        {
            var found = await ExternalRatingsManager.GetRestaurantRatings("GalvaFen Alfama", AlfamaLat, AlfamaLng);

            // One result comes back for each service that lists the place, in this order; the
            // Ribeira lookup below shows that services without the place are left out.
            Assert.Equal(new[] { ReviewSource.Facebook, ReviewSource.Foursquare, ReviewSource.Google, ReviewSource.Yelp, ReviewSource.Zomato }, found.Select(r => r.RatingSource));
            // Each rating is kept as its service gives it, so 8.6 stands beside values under 5.
            Assert.Equal(new[] { 4.7, 8.6, 4.5, 4.0, 4.2 }, found.Select(r => r.Rating));
            // Facebook's search gives no reviews; Foursquare's tips come newest first.
            Assert.Equal(new[] { null, "Tiago Reis", "Ana Lopes", "Mark T.", "Rita S." }, found.Select(r => r.Reviews?.First().UserName));

            var ribeira = await ExternalRatingsManager.GetRestaurantRatings("GalvaFen Ribeira", 41.1407, -8.6131);
            // Only three services list Ribeira, and they keep the same order with the others left
            // out.
            Assert.Equal(new[] { (ReviewSource.Google, 4.3), (ReviewSource.Yelp, 3.5), (ReviewSource.Zomato, 3.9) }, ribeira.Select(r => (r.RatingSource, r.Rating)));
        }

        [Fact]
        public async Task ANameWithNoPlaceNearThePosition_GivesNoRestaurant()
        {
            // GalvaFen Ribeira is in Porto, far from Alfama.
            Assert.Empty(await ExternalRatingsManager.GetRestaurantRatings("GalvaFen Ribeira", AlfamaLat, AlfamaLng));
            // A lookup on one service with no match gives null instead of an empty list.
            Assert.Null(await ExternalRatingsManager.GetRestaurantRatingsFromGoogle("Tasca Fechada", AlfamaLat, AlfamaLng));
        }
    }

    /// <summary>
    /// Google's places, autocomplete and geocoding, against their stand-ins' seeded places.
    /// </summary>
    public class GooglePlacesTests : ServerTest
    {
        [Fact]
        public async Task AnAutocompletedPlace_GivesItsDetails()
        {
            var found = await new GooglePlaces().SearchLocations("Alfama", "pt");

            // Exactly one prediction comes back, and its place_id is what GetPlaceDetails takes.
            var prediction = Assert.Single(found.predictions);
            Assert.Equal("GalvaFen Alfama, Rua dos Remédios 48, 1100-441 Lisboa, Portugal", prediction.description);
            Assert.Equal(20, prediction.zoomLevel);
            // GetPlaceDetails is static while SearchLocations needs an instance; the details sit
            // under result.
            var details = (await GooglePlaces.GetPlaceDetails(prediction.place_id)).result;
            Assert.Equal(("GalvaFen Alfama", 4.5f, 38.7116), (details.name, details.rating, details.geometry.location.lat));
            Assert.Equal("Ana Lopes", details.reviews.Single().author_name);
            // Text with an ampersand reaches the service whole.
            Assert.Equal("ChIJgalvafenRibeira02", Assert.Single((await new GooglePlaces().SearchLocations("Porto & Ribeira", "pt")).predictions).place_id);
        }

        [Fact]
        public async Task Geocoding_FindsAPlaceByName_AndThePlacesAtAPosition()
        {
            var porto = await GooglePlaces.GetCoordinates("Porto");
            Assert.Equal((41.1579, -8.6291), (porto.lat, porto.lng));
            // An empty name gives null from both lookups instead of a place or bounds.
            Assert.Null(await GooglePlaces.GetCoordinates(""));
            Assert.Null(GooglePlaces.GetBounds(""));
            // As with the autocomplete text, an address with an ampersand arrives whole and finds
            // the Alfama place.
            Assert.Equal(38.7116, (await GooglePlaces.GetCoordinates("Lisboa & Alfama")).lat);

            // The position that getLocal returns must fall within the bounds given for Lisboa.
            var here = await new GooglePlaces().getLocal();
            Assert.True(here.isWithin(GooglePlaces.GetBounds("Lisboa")));
            // Coordinates are sent as invariant-culture strings, so a decimal comma never replaces
            // the point.
            var geocode = await GooglePlaces.GetGeoCode(here.lat.ToString(CultureInfo.InvariantCulture), here.lng.ToString(CultureInfo.InvariantCulture));
            // Reverse geocoding that position gives exactly one result.
            Assert.Equal("Lisboa, Portugal", geocode.results.Single().formatted_address);
        }
    }
}
