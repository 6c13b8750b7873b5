using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AyaNova.Biz;
using AyaNova.Util;

namespace AyaNova.PickList
{
    /// <summary>
    /// Build the template driven Picklist queries from pickLists
    /// </summary>
    internal static class PickListSqlBuilder
    {

        /// <summary>
        /// Hard cap on rows returned, applied as a SQL limit, so an empty search on a large table
        /// still returns at most 100 rows.
        /// </summary>
        private const int MAXIMUM_RESULT_COUNT = 100;

        /// <summary>
        /// Returns one select of the form id as plId, active as plActive, concat_ws of the template
        /// columns as plname, with optional filters, an order by and the limit.
        /// </summary>
        internal static string Build(IAyaPickList pickList, List<string> templateColumnNames, string? autoCompleteQuery, string? tagSpecificQuery, bool IncludeInactive, long[] preIds, string? variant)
        {

            bool FilterByAutoComplete = false;
            if (!String.IsNullOrWhiteSpace(autoCompleteQuery))
                FilterByAutoComplete = true;

            bool FilterByTag = false;
            if (!String.IsNullOrWhiteSpace(tagSpecificQuery))
                FilterByTag = true;

            //escape single quotes so the search text stays inside the sql string literals
            if (FilterByAutoComplete)
                autoCompleteQuery = autoCompleteQuery.Replace("'", "''");
            // Doubling single quotes is the only escaping applied, since both search texts are
            // placed directly inside quoted SQL literals.
            if (FilterByTag)
                tagSpecificQuery = tagSpecificQuery.Replace("'", "''");


            List<string> sqlColumns = new List<string>(); //used for output columns from sql, these can be more complex, i.e. replace null date values etc.
            List<string> sqlAutocompleteSearch = new List<string>(); //used for filtering by autocomplete
            List<string> sqlOrderBy = new List<string>();

            //Note: these two simply get the defined columns for each non-template non-outputcolumns item so no template junk
            string Id = String.Empty;
            string Active = String.Empty;

            string tagSpecificFilter = String.Empty;
            string query = String.Empty;
            string preselectIdFilter = String.Empty;
            string activeFilter = String.Empty;

            //Variant?
            string variantCriteria = string.Empty;
            bool useVariant = false;
            // A variant only applies when the list implements IAyaPickListVariant and returns
            // non-empty criteria; otherwise it is ignored without an error.
            if (!string.IsNullOrWhiteSpace(variant) && pickList is IAyaPickListVariant)
            {
                variantCriteria = ((IAyaPickListVariant)pickList).GetVariantCriteria(variant);
                useVariant = !String.IsNullOrWhiteSpace(variantCriteria);
            }


            //Find the required rowId field
            var rowIdField = pickList.ColumnDefinitions.FirstOrDefault(z => z.IsRowId);
            // Every list must define exactly one usable row id column, since both the id output
            // and the preselected filter depend on it.
            if (rowIdField == null)
                throw new ArgumentNullException("DEV ERROR in PickListSqlBuilder.cs: picklist for " + pickList.DefaultListAType.ToString() + " has no rowId column specified in columnDefinitions list");

            //These are always the same
            Id = rowIdField.SqlIdColumnName + " as plId";

            //NOTE:
            //This substitutes items from incoming array as required by the UI load of a form
            //must be considered in addition, not replacing (i.e. load the rest of the data), otherwise things like autocompleteitem filtering from an id wouldn't work
            //This allows us to pick an item from an autocompleteitem search and have the highlighted text be the actual legitimate name of the object being searched for and then groomed to match
            //even if the source item text has been changed, which could otherwise mean it wouldn't actually match the name of the AutoCompeteItem anymore

            if (preIds.Length > 0)
                preselectIdFilter = $"{rowIdField.SqlIdColumnName} in ({string.Join(",", preIds)})";

            //Find the required active field
            var activeField = pickList.ColumnDefinitions.FirstOrDefault(z => z.IsActiveColumn);
            // Lists without an active column report every row as active, and no active filter is
            // added even when inactive rows are excluded.
            if (activeField == null)
                Active = "true as plActive"; //There is always an active column so if this is null then there is no active/inactive concept for these objects so everything is set active
            else
            {
                Active = activeField.SqlValueColumnName + " as plActive";
                // Preselected ids stay visible even when inactive, so a saved selection of an
                // inactive item can still be shown.
                if (!IncludeInactive)
                {
                    //if inactive not wanted we still have to display preloaded ids in any case
                    if (preIds.Length > 0)
                        activeFilter = $"({rowIdField.SqlIdColumnName} in ({string.Join(",", preIds)})) or  ({activeField.SqlValueColumnName} = true)";
                    else
                        activeFilter = $"{activeField.SqlValueColumnName} = true";
                }

            }



            if (FilterByTag)
            {
                var tagsField = pickList.ColumnDefinitions.FirstOrDefault(z => z.ColumnDataType == UiFieldDataType.Tags);
                // Tag search joins the tag array with commas and matches a substring, so a partial
                // tag or text across two adjacent tags can match.
                tagSpecificFilter = $"(array_to_string({tagsField.GetSqlValueColumnName()},',') like '%{tagSpecificQuery}%')";
            }


            // Template fields with no matching column definition are skipped without error, so a
            // stale custom template only loses that column.
            foreach (var ColumnName in templateColumnNames)
            {
                //For each template field

                //What field is this?
                var panelField = pickList.ColumnDefinitions.FirstOrDefault(z => z.FieldKey == ColumnName);
                if (panelField != null)
                {
                    //Get this fields SQL columnName
                    var fldValueSqlCol = panelField.GetSqlValueColumnName();

                    string colAutoComplete = string.Empty;

                    if (panelField.ColumnDataType == UiFieldDataType.Tags)
                    {
                        sqlColumns.Add("(array_to_string(" + fldValueSqlCol + ",','))");
                        sqlOrderBy.Add(fldValueSqlCol);

                        //try to filter on tags
                        if (FilterByAutoComplete)
                        {

                            // When a tag query is present, typed text is not matched against tags,
                            // so the two searches do not compete on the same column.
                            if (!FilterByTag)  //don't compete these, if there is a tag query it's the tag (or a part of the tag) and that's it (search is a different function) otherwise there would be two conflicting searches going on and no results
                            {
                                //Note here that when filtering on tags, it's an array of one,a nd it's a hard bet that the user wants the text all in 
                                //one tag, but we allow searching on partial tags, if that weren't the case it would be pear shaped because each tag string must match totally

                                if (ServerGlobalBizSettings.Cache.FilterCaseSensitive)
                                    colAutoComplete = $"(array_to_string({fldValueSqlCol},',') like '%{autoCompleteQuery}%')";
                                else
                                    colAutoComplete = $"(lower(array_to_string({fldValueSqlCol},',')) like lower('%{autoCompleteQuery}%'))";
                            }

                        }
                    }
                    else if (panelField.ColumnDataType == UiFieldDataType.Text || panelField.ColumnDataType == UiFieldDataType.EmailAddress || panelField.ColumnDataType == UiFieldDataType.HTTP)
                    {
                        //Each of these are defined as "text" types so no cast required

                        sqlColumns.Add(fldValueSqlCol);
                        sqlOrderBy.Add(fldValueSqlCol);

                        if (FilterByAutoComplete)
                        {
                            if (ServerGlobalBizSettings.Cache.FilterCaseSensitive)
                                colAutoComplete = $"({fldValueSqlCol} like '%{autoCompleteQuery}%')";
                            else
                                colAutoComplete = $"(lower({fldValueSqlCol}) like lower('%{autoCompleteQuery}%'))";
                        }
                    }
                    else
                    //Here is where we have to cast column to text as it's not already a text type (and can be coerced i.e. number, date etc)
                    {
                        //otherise it's a column we cannot search against without specifically casting to text

                        sqlColumns.Add(fldValueSqlCol);
                        sqlOrderBy.Add(fldValueSqlCol);

                        if (FilterByAutoComplete)
                        {
                            if (ServerGlobalBizSettings.Cache.FilterCaseSensitive)
                                colAutoComplete = $"(cast ({fldValueSqlCol} as text) like '%{autoCompleteQuery}%')";
                            else
                                colAutoComplete = $"(lower(cast ({fldValueSqlCol} as text)) like lower('%{autoCompleteQuery}%'))";
                        }
                    }

                    //if we have an autocomplete criteria add it
                    if (FilterByAutoComplete)
                    {
                        // Each field's text match is collected separately, and the matches are
                        // later combined with or, so a hit in any column is enough.
                        if (!String.IsNullOrWhiteSpace(colAutoComplete))
                            sqlAutocompleteSearch.Add(colAutoComplete);
                    }
                }
            }

            var Select = new StringBuilder();
            Select.Append("select ");

            Select.Append(Id);
            Select.Append(", ");

            Select.Append(Active);
            Select.Append(", ");

            Select.Append("concat_ws(' ', ");

            foreach (string s in sqlColumns)
            {
                Select.Append(s);
                // If the template matched no columns, this trim removes the opening bracket of
                // concat_ws and the SQL is malformed.
                Select.Append(",");
            }

            //Trim the last ","
            Select.Length -= 1;

            Select.Append(") as plname");
            Select.Append(" ");

            Select.Append(pickList.SQLFrom);


            //do where if it's needed

            //Are we going to use a " where " clause?
            if (preIds.Length > 0 || (sqlAutocompleteSearch.Count > 0) | useVariant | FilterByTag | !String.IsNullOrWhiteSpace(activeFilter))
            {
                // Order matters: variant, then tag, then active, then preselected, then the text
                // search, each ending in and, with the trailing and trimmed below.
                Select.Append(" where ");

                //variants trump everything and must be first
                if (useVariant)
                    Select.Append($"({variantCriteria}) and ");

                //tag search must follow variant but supercedes everything else here
                if (FilterByTag)
                {
                    //Are we going to use an " and "?
                    Select.Append(tagSpecificFilter);
                    Select.Append(" and ");
                }

                //Include inactive?
                if (!String.IsNullOrWhiteSpace(activeFilter))
                {
                    //Yes, will we use an " and "?
                    Select.Append(activeFilter);
                    Select.Append(" and ");
                }

                //preselect? 
                //Are we going to use an " and "?
                if (preIds.Length > 0)
                {
                    // Preselected ids restrict the result to those rows; combined with typed text
                    // both must match.
                    Select.Append(preselectIdFilter);
                    Select.Append(" and ");
                }

                if (sqlAutocompleteSearch.Count > 0)
                {
                    Select.Append("(");

                    foreach (string s in sqlAutocompleteSearch)
                    {
                        Select.Append(s);
                        Select.Append(" or ");
                    }

                    //Trim the " or "
                    Select.Length -= 4;

                    Select.Append(")");
                }
                else
                {
                    // With no text search the last and-joined filter leaves a trailing " and " of
                    // five characters that must be removed.
                    if (Select.ToString().EndsWith(" and "))
                    {
                        Select.Length -= 5;
                    }
                }


            }

            //do order by
            Select.Append(" order by ");

            foreach (string s in sqlOrderBy)
            {
                Select.Append(s);
                Select.Append(",");
            }
            //Trim the last ","
            Select.Length--;

            // Example: a project list with name and tags, query 'ab', active only, ends as "where
            // aproject.active = true and ((aproject.name like '%ab%') or ...) order by
            // aproject.name,aproject.tags limit 100" in case-sensitive mode.
            Select.Append($" limit {MAXIMUM_RESULT_COUNT}");

            return Select.ToString();
        }

    }
}
