/*
 * Tracks progress through a menu: the menu itself, its number of levels, the current level and the
 * products allowed next.
 */
namespace RestaurantApp
{
    using RestaurantApp.Model;
    using System.Collections.Generic;
    using System;

    class CurrentMenu
    {
        public Guid ItemId { get; set; }
        public int CurrentLevelMenu { get; set; }

        public SectionProductMenu Menu { get; set; }

        public List<SectionProductObject> NextProductsAllow { get; set; }

        public int Levels { get; set; }

        public CurrentMenu()
        {
            this.NextProductsAllow = new List<SectionProductObject>();
        }

        /// <summary>
        /// True only on exact equality, so CurrentLevelMenu 3 with Levels 3 is complete, while 4 is
        /// not.
        /// </summary>
        public bool IsComplete()
        {
            if (this.Levels == this.CurrentLevelMenu)
            {
                return true;
            }

            return false;
        }
    }
}
