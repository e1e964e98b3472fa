/*
 * Holds 35 string properties in letter groups: a1 to a4, b1 to b10, c1 to c7, d1 to d3, e1 to e3,
 * f1 to f3 and g1 to g5.
 */
namespace BrileRen.Models
{
    /// <summary>
    /// Has no logic or validation; every property has a public getter and setter.
    /// </summary>
    public class Deviation
    {
        /// <summary>
        /// Each property is null until it is set.
        /// </summary>
        public string a1 { get; set; }
        public string a2 { get; set; }
        public string a3 { get; set; }
        public string a4 { get; set; }
        public string b1 { get; set; }
        public string b2 { get; set; }
        public string b3 { get; set; }
        public string b4 { get; set; }
        public string b5 { get; set; }
        public string b6 { get; set; }
        public string b7 { get; set; }
        public string b8 { get; set; }
        public string b9 { get; set; }
        public string b10 { get; set; }
        public string c1 { get; set; }
        public string c2 { get; set; }
        public string c3 { get; set; }
        public string c4 { get; set; }
        public string c5 { get; set; }
        public string c6 { get; set; }
        public string c7 { get; set; }
        public string d1 { get; set; }
        public string d2 { get; set; }
        public string d3 { get; set; }
        public string e1 { get; set; }
        public string e2 { get; set; }
        public string e3 { get; set; }
        public string f1 { get; set; }
        public string f2 { get; set; }
        public string f3 { get; set; }
        public string g1 { get; set; }
        public string g2 { get; set; }
        public string g3 { get; set; }
        public string g4 { get; set; }
        public string g5 { get; set; }
    }
}
