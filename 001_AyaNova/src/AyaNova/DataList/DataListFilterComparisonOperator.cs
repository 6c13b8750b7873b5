using System.Collections.Generic;

namespace AyaNova.DataList
{
    //Translates client data filtering request into something the ApplyFiltering routine understands
    //not to be confused with SQLFilterOperator which is actual sql filtering operators for a database
    public static class DataListFilterComparisonOperator
    {
        public const string Equality = "=";
        public static List<string> operators;
        /// <summary>
        /// Built lazily on first read and cached in a public static field, so the first concurrent
        /// readers could each build the list.
        /// </summary>
        public static List<string> Operators
        {
            get
            {
                if (operators == null)
                {
                    operators = new List<string>();
                    operators.Add(Equality);
                    operators.Add(GreaterThan);
                    operators.Add(GreaterThanOrEqualTo);

                    operators.Add(LessThan);
                    operators.Add(LessThanOrEqualTo);
                    operators.Add(NotEqual);

                    operators.Add(StartsWith);
                    operators.Add(EndsWith);
                    operators.Add(Contains);
                    operators.Add(NotContains);
                }
                return operators;
            }
        }

        public const string GreaterThan = ">";
        public const string GreaterThanOrEqualTo = ">=";
        public const string LessThan = "<";
        public const string LessThanOrEqualTo = "<=";
        public const string NotEqual = "!=";
        //custom text comparison operators
        public const string StartsWith = "%-";
        public const string EndsWith = "-%";
        public const string Contains = "-%-";
        public const string NotContains = "!-%-";
    }
}
