/*
 * Patient record with its measures; derives the most recent activity date and a full name, and
 * builds an HTML fragment of the filled-in physical details for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltenix.Moss.Services;

namespace Teltenix.Moss.Models
{
    public class Patient
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Weight { get; set; }
        public int Size { get; set; }
        public DateTime Birthday { get; set; }
        public float ShoeSize { get; set; }
        public DateTime LastVisit { get; set; }
        public List<Measure> Measures { get; set; }
        public DateTime LastActivity
        {
            get
            {
                // With no measures or a null list, falls back to LastVisit; otherwise gives the
                // latest measure Date, even if it is earlier than LastVisit.
                return Measures == null || Measures.Count == 0 ? LastVisit : 
                                                          Measures.Max(m => m.Date);
            }
        }
        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }

        internal string GetInfo()
        {
            string inf = "";
            // Zero or negative values are skipped; each kept line ends with <br />, so Weight 70
            // adds the translated label followed by " : 70 kg<br />".
            if (Weight > 0) inf = inf + Traduction.Traduire("weight") + " : " + Weight + " kg<br />";
            if (Size > 0) inf = inf + Traduction.Traduire("size") + " : " + Size + " cm<br />";
            if (ShoeSize > 0) inf = inf + Traduction.Traduire("shsize") + " : " + ShoeSize + "<br />";
            // The year test drops an unset birthday, since a default DateTime is in year 1.
            if (Birthday.Year > 1901) inf = inf + Traduction.Traduire("birthday") + " : " + Birthday.ToString("dd MMM yyyy")+ "<br />";
            return inf;
        }
    }
}
