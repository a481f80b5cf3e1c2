/*
 * Holds a reservation's name, date, number of people and notes, visible only within the assembly.
 */
namespace RestaurantApp
{
    using System;
    
    internal class CartReservation
    {
	    public string Name { get; set; }

	    public DateTime Date { get; set; }

	    public short People { get; set; }

	    public string Notes { get; set; }

    }
}
