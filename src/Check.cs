/*
 * Check holds a numeric kind with a name and detail; Advice groups a kind, defaulting to 3, with a
 * title and text lines.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MiveZa
{
    internal class Check
    {
        public int Kind;
        public string Name, Detail;
        public Check(int k, string n, string d) { Kind = k; Name = n; Detail = d; }
    }

    internal class Advice
    {
        public int Kind = 3;
        public string Title = "";
        public List<string> Lines = new List<string>();
    }
}
