// Stands in for the restaurant platform's API server (api/query/…): the stores' product catalogue
// (products with their store prices, stock and texts, families, menus, suggestions, upgrades,
// exclusions), the daily and production stock, product highlights and the stores' product tags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class CatalogueApi
    {
        /// <summary>The lists of a products reply keyed by ProductID.</summary>
        static readonly string[] ProductLists = { "Products", "ProductTranslations", "ProductImages", "NutritionalValues", "ProductAllergens", "ProductDailyForNextDays", "ProductSuppliers", "ProductDailyTypeProducts", "ProductPackagings", "ProductFamilies" };
        /// <summary>Those keyed by ProductID that only a store's whole catalogue carries.</summary>
        static readonly string[] StoreLists = { "Menus", "Ingredients", "Suggestions", "DeliveryExclusions", "DayExclusions", "Characteristics", "Upgrades" };

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api/query");

            // The store's whole catalogue; publishedFamiliesOnly leaves out the families with no published product.
            api.MapGet("GetProducts", (HttpContext c) => InStore(c, store =>
            {
                var language = State.Language(LanguageID(c));
                var sold = Sold(new[] { store }).ToList();
                var result = Products(sold, language, StoreLists);
                var families = State.CatalogueRows("Families").Where(f => (long)f["StoreID"] == store.StoreID).ToList();
                if (!bool.TryParse(Query(c, "publishedFamiliesOnly"), out var publishedOnly) || publishedOnly)
                    families = families.Where(f => Shown(f, families, sold)).ToList();
                var familyIds = families.Select(f => (long)f["ProductFamilyID"]).ToList();
                var menuIds = result["Menus"].Select(m => (long)m["ProductMenuID"]).ToList();
                result["Families"] = new JArray(families.Select(f => f.DeepClone()));
                result["FamilyTranslations"] = Rows("FamilyTranslations", r => familyIds.Contains((long)r["ProductFamilyID"]), language);
                result["MenuLevels"] = Rows("MenuLevels", r => menuIds.Contains((long)r["ProductMenuID"]), language);
                result["MenuProducts"] = Rows("MenuProducts", r => menuIds.Contains((long)r["ProductMenuID"]) && sold.Any(p => (long)p["ProductID"] == (long)r["ProductID"]), language);
                return Json(result);
            }));
            // One product of the store (empty lists when the store does not sell it).
            api.MapGet("GetProduct", (HttpContext c) => InStore(c, store =>
                Json(Products(Sold(new[] { store }).Where(p => p["ProductID"].ToString() == Query(c, "productID")), State.Language(LanguageID(c))))));
            // The counted stock of the store's products outside the production tables.
            api.MapGet("GetDailyStock", (HttpContext c) => InStore(c, store => Json(Stock(store, f => (int?)f["ProdutionTableValidation"] == null))));
            // The counted stock of the products of the store's families on that production table.
            api.MapGet("GetProductionStock", (HttpContext c) => InStore(c, store =>
                Json(Stock(store, f => ((int?)f["ProdutionTableValidation"])?.ToString() == Query(c, "productionTableValidation")))));
            // The highlights running at dateTime (now when not given), of the store or its brand when storeID is given.
            api.MapGet("GetProductHighlights", (HttpContext c) =>
            {
                var at = DateTime.TryParse(Query(c, "dateTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Now;
                var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeID"));
                if (store == null && Query(c, "storeID") != null)
                    return Error(StatusCodes.Status404NotFound, "No such store");
                return Json(Highlights(at)
                    .Where(h => store == null || h["Stores"].Any(s => (long)s["StoreID"] == store.StoreID) || h["Brands"].Any(b => (long)b["BrandID"] == (long)store.Row["BrandID"]))
                    .Select(h => StoresApi.Without(h, "StartDate", "EndDate")));
            });
            api.MapGet("GetProductStoreTags", (HttpContext c) => InStore(c, store => Json(State.ProductStoreTags.Where(t => (long)t["StoreID"] == store.StoreID))));
        }

        /// <summary>The answer for the store the request's storeID names; 404 when there is none.</summary>
        internal static IResult InStore(HttpContext c, Func<Store, IResult> answer)
        {
            var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeID"));
            return store == null ? Error(StatusCodes.Status404NotFound, "No such store") : answer(store);
        }

        /// <summary>The ProductStores rows of the products the stores sell (published).</summary>
        internal static IEnumerable<JObject> Sold(IEnumerable<Store> stores)
        {
            var ids = stores.Select(s => s.StoreID).ToList();
            return State.CatalogueRows("ProductStores").Where(r => ids.Contains((long)r["StoreID"]) && (bool?)r["Published"] != false);
        }

        /// <summary>
        /// A products reply: the given ProductStores rows and, of every product list (and the extra
        /// lists), the rows of their products, texts in the language.
        /// </summary>
        internal static JObject Products(IEnumerable<JObject> sold, Language language, IEnumerable<string> extra = null)
        {
            var rows = sold.ToList();
            var ids = new HashSet<long>(rows.Select(r => (long)r["ProductID"]));
            var result = new JObject { ["ProductStores"] = new JArray(rows.Select(r => r.DeepClone())) };
            foreach (var list in ProductLists.Concat(extra ?? Enumerable.Empty<string>()))
                result[list] = Rows(list, r => ids.Contains((long)r["ProductID"]), language);
            return result;
        }

        /// <summary>The products highlighted now in the published stores.</summary>
        internal static JObject Suggested(Language language)
        {
            var highlighted = Highlights(DateTime.Now).Select(h => (long)h["ProductID"]).ToList();
            return Products(Sold(Published()).Where(p => highlighted.Contains((long)p["ProductID"])), language);
        }

        /// <summary>The product's name in the language.</summary>
        internal static string Name(JObject productStore, Language language)
        {
            return (string)State.CatalogueRows("ProductTranslations")
                .FirstOrDefault(t => (long)t["ProductID"] == (long)productStore["ProductID"] && InLanguage(t, language))?["Name"];
        }

        /// <summary>True for a row in the language, or one with no language.</summary>
        internal static bool InLanguage(JObject row, Language language)
        {
            var id = (int?)row.GetValue("LanguageID", StringComparison.OrdinalIgnoreCase);
            return id == null || id == language.LanguageID;
        }

        static JArray Rows(string list, Func<JObject, bool> which, Language language)
        {
            return new JArray(State.CatalogueRows(list).Where(r => which(r) && InLanguage(r, language)).Select(r => r.DeepClone()));
        }

        static IEnumerable<JObject> Highlights(DateTime at)
        {
            return State.ProductHighlights.Where(h => ((DateTime?)h["StartDate"] ?? DateTime.MinValue) <= at && at <= ((DateTime?)h["EndDate"] ?? DateTime.MaxValue));
        }

        /// <summary>A family is shown when it or one of its sub-families holds a product sold.</summary>
        static bool Shown(JObject family, List<JObject> families, List<JObject> sold)
        {
            var id = (long)family["ProductFamilyID"];
            return sold.Any(p => FamiliesOf((long)p["ProductID"]).Contains(id))
                || families.Any(f => (long?)f["ProductFamilyParentID"] == id && Shown(f, families, sold));
        }

        /// <summary>The product's own family and those ProductFamilies links it to.</summary>
        static IEnumerable<long> FamiliesOf(long productId)
        {
            return State.CatalogueRows("Products").Concat(State.CatalogueRows("ProductFamilies"))
                .Where(p => (long)p["ProductID"] == productId).Select(p => (long)p["ProductFamilyID"]);
        }

        /// <summary>[{ProductID, Stock}] of the store's products with a counted stock whose own family passes.</summary>
        static IEnumerable<object> Stock(Store store, Func<JObject, bool> family)
        {
            var families = State.CatalogueRows("Families").Where(f => (long)f["StoreID"] == store.StoreID && family(f)).Select(f => (long)f["ProductFamilyID"]).ToList();
            var inFamilies = State.CatalogueRows("Products").Where(p => families.Contains((long)p["ProductFamilyID"])).Select(p => (long)p["ProductID"]).ToList();
            return Sold(new[] { store })
                .Where(r => (decimal?)r["Stock"] != null && inFamilies.Contains((long)r["ProductID"]))
                .Select(r => new { ProductID = (long)r["ProductID"], Stock = (decimal)r["Stock"] });
        }
    }
}
