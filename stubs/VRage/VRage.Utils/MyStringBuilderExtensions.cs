// Stand-in for the engine's VRage.Utils: a date and time written into a string builder in a form fit for file names.
using System;
using System.Text;

namespace VRage.Utils
{
    public static class MyStringBuilderExtensions
    {
        public static StringBuilder GetFormatedDateTimeForFilename(this StringBuilder sb, DateTime dateTime)
            => sb.Append(dateTime.ToString("yyyy-MM-dd_HH-mm-ss"));
    }
}
