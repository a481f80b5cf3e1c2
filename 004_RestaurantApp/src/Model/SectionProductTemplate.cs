/*
 * Keeps the product templates that set which products a kiosk offers. ProductsTemplate is the
 * per-store cache entry, with flat lists of templates, template products and exclusions.
 * GetValidTemplates picks the templates assigned to the kiosk and active at a given time, and
 * attaches each one's product and exclusion rows. GetTemplateProducts and
 * GetTemplateExcludedProducts flatten those rows into product id sequences. They read the attached
 * Products and ProductsExclusion, so templates must pass through GetValidTemplates first.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace RestaurantApp.Model
{
	public class ProductsTemplate
	{
        public List<SectionProductsTemplate> sectionProductsTemplates { get; set; }
        public List<SectionProductsTemplateProduct> sectionProductsTemplateProducts { get; set; }
        public List<SectionProductsTemplateProductExclusion> sectionProductsTemplateProductExclusions { get; set; }

        public static ProductsTemplate Get(Manager manager, long storeID) {

            ProductsTemplate ret = null;

            // TryGetValue sets ret to null when the store has no entry, so both branches return
            // the cached entry or null.
            if(manager._PRODUCT_TEMPLATES.TryGetValue(storeID, out ret))
            {
                return ret;
            }
            else
            {
                return ret;
            }

		}
	}

    public class SectionProductsTemplate
    {
        public long TemplateID { get; set; } // PK
        public long CompanyID { get; set; }
        public string TemplateName { get; set; }
        public DateTime StartDate { get; set; }  
        public DateTime EndDate { get; set; }
        public bool AllowModifiers { get; set; }
        public bool AllowSuggestive { get; set; }

        public IEnumerable<SectionProductsTemplateProduct> Products { get; set; }
        public IEnumerable<SectionProductsTemplateProductExclusion> ProductsExclusion { get; set; }

        public static List<SectionProductsTemplate> GetValidTemplates(Manager manager, long storeId, long kioskId, List<long> kioskTemplates, DateTime dtValid)
        {
            ProductsTemplate sectionProductsTemplate = ProductsTemplate.Get(manager, storeId);

            if (sectionProductsTemplate == null)
                return null;

            // The date range includes both ends: a template running from day 1 to day 10 is valid
            // at any moment from day 1 through day 10.
            var validTemplatesTemp = sectionProductsTemplate.sectionProductsTemplates
                .Where(q => kioskTemplates.Any(q1 => q1 == q.TemplateID) && q.StartDate <= dtValid && q.EndDate >= dtValid);

            // Gives null rather than an empty list when no template applies, the same as when the
            // store has no cache entry.
            if (validTemplatesTemp == null || !validTemplatesTemp.Any())
                return null;

            // Assigns to the cached template objects themselves. Products and ProductsExclusion
            // are deferred Where queries over the cached lists, evaluated only when read.
            foreach (SectionProductsTemplate item in validTemplatesTemp)
            {
                item.Products = sectionProductsTemplate.sectionProductsTemplateProducts.Where(q => q.TemplateID == item.TemplateID);
                item.ProductsExclusion = sectionProductsTemplate.sectionProductsTemplateProductExclusions.Where(q => q.TemplateID == item.TemplateID);
            }
         
            return validTemplatesTemp.ToList();
        }


        /// <summary>
        /// A product listed in several templates appears once per template; the Select is deferred
        /// until enumerated.
        /// </summary>
        public static IEnumerable<long> GetTemplateProducts(Manager manager, IEnumerable<SectionProductsTemplate> validTemplates)
        {
            List<SectionProductsTemplateProduct> products = new List<SectionProductsTemplateProduct>();

            foreach (SectionProductsTemplate item in validTemplates)
            {
                products.AddRange(item.Products);
            }

            return products.Select(q => q.ProductID);
        }

        public static IEnumerable<long> GetTemplateExcludedProducts(Manager manager, IEnumerable<SectionProductsTemplate> validTemplates)
        {
            List<SectionProductsTemplateProductExclusion> productsExclusion = new List<SectionProductsTemplateProductExclusion>();

            foreach (SectionProductsTemplate item in validTemplates)
            {
                // Throws if a template's ProductsExclusion was never set, since AddRange rejects
                // null.
                productsExclusion.AddRange(item.ProductsExclusion);
            }

            return productsExclusion.Select(q => q.ProductID);
        }


    }

    public class SectionProductsTemplateProduct
    {
        public long TemplateID { get; set; }  // PK
        public long ProductID { get; set; } // PK
        public string ProductName { get; set; }
        public string ProductFamilyName { get; set; }

        /// <summary>
        /// Nullable, so a template product need not be tied to a menu.
        /// </summary>
        public long? ProductMenuID { get; set; }
    }

    public class SectionProductsTemplateProductExclusion
    {
        public long TemplateID { get; set; } // PK
        /// <summary>
        /// Part of the key, though GetTemplateExcludedProducts reads only ProductID.
        /// </summary>
        public long ProductMenuID { get; set; } // PK
        public long ProductID { get; set; } // PK
    }
}
