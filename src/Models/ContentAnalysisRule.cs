/*
 * Holds a content analysis rule and turns its match-condition tree into an Outlook DASL filter
 * string. The dynamic constructor copies the input into these properties through a JSON round
 * trip, then walks _match_conds_json. Leaf nodes, which carry "prop", become one clause through
 * the equality or contains builder; other nodes join the results of two children with AND or OR.
 * Both builders read content_search_in_body and content_search_in_attachment, so those must
 * already be populated when the walk runs. Each leaf's name and first operand are also copied into
 * filterContent. Failures are logged rather than thrown, leaving empty or partial results.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OutlookAddIn_VSTO;
using System;
using System.Linq;

namespace OutlookAddIn_VSTO.Models
{
    public class ContentAnalysisRule
    {
        /// <summary>
        /// Property names have to keep matching the JSON keys, because PopulateObject fills them by
        /// name.
        /// </summary>
        public int _id { get; set; } = 0;
        public string search_type { get; set; } = "";
        public string name { get; set; } = "";
        public string description { get; set; } = "";
        public bool content_search_in_body { get; set; } = false;
        public bool content_search_in_attachment { get; set; } = false;
        public int risk_score { get; set; } = 0;
        /// <summary>
        /// Derived from _match_conds_json by the dynamic constructor, and "" when no leaf yields a
        /// clause.
        /// </summary>
        public string filterString { get; set; } = "";
        public JObject filterContent { get; set; } = new JObject();
        public JObject _match_conds_json { get; set; } = new JObject();
        /// <summary>
        /// This constructor builds no filter, so filterString stays "".
        /// </summary>
        public ContentAnalysisRule()
        {

        }
        public ContentAnalysisRule(dynamic rule)
        {
            _id = 0;
            search_type = "";
            name = "";
            description = "";
            content_search_in_body = false;
            content_search_in_attachment = false;
            risk_score = 0;
            filterString = "";
            filterContent = new JObject();
            _match_conds_json = new JObject();

            try
            {
                // Serialising and then populating copies every matching key onto this object, so
                // the content flags are set before CreateFilterString reads them.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(rule), this);
                filterString = CreateFilterString(_match_conds_json);
            }
            catch (Exception ex)
            {
                // Errors from either step are logged and swallowed, so construction always
                // completes, possibly with an empty filterString.
                Globals.ThisAddIn.Logger.Error("ContentAnalysisRule.ContentAnalysisRule Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }
        /// <summary>
        /// Recursive walk of one node; it returns "" for a null node, for an op it does not handle,
        /// or after an exception.
        /// </summary>
        private string CreateFilterString(JObject _match_conds_json)
        {
            string sResult = "";
            try
            {
                if (_match_conds_json != null)
                {
                    // A node with "prop" is a leaf; any other node is read as a binary node whose
                    // two children sit in "opd".
                    if (_match_conds_json["prop"] != null)
                    {
                        // An op other than eq or contain adds no clause, but the leaf's pair is
                        // still added to filterContent.
                        switch (_match_conds_json["op"].ToString())
                        {
                            case "eq":
                                // Only opd[0] is used. A missing "not" gives a null token, which
                                // Convert.ToBoolean turns into false, so the leaf is not negated.
                                sResult = sResult + CreateFilterStringForEquality(_match_conds_json["prop"].ToString(), _match_conds_json["opd"][0].ToString(), Convert.ToBoolean(_match_conds_json["not"]));
                                break;
                            case "contain":
                                sResult = sResult + CreateFilterStringForContains(_match_conds_json["prop"].ToString(), _match_conds_json["opd"][0].ToString(), Convert.ToBoolean(_match_conds_json["not"]));
                                break;
                            default:
                                break;
                        }
                        // JObject.Add throws on a repeated key. A second leaf with the same prop
                        // still returns its clause, since sResult is already set, but
                        // filterContent keeps the first value.
                        filterContent.Add(string.Format("{0}", _match_conds_json["prop"]), string.Format("{0}", _match_conds_json["opd"][0]));
                    }
                    else
                    {
                        // Only indexes 0 and 1 are read. With a single child, opd[1] throws, and
                        // the catch returns "" for the whole node.
                        string sPart1 = CreateFilterString((JObject)_match_conds_json["opd"][0]);
                        string sPart2 = CreateFilterString((JObject)_match_conds_json["opd"][1]);

                        // Example: "and" over a subject leaf and a content leaf with both flags
                        // off collapses to the subject clause alone, so the condition is dropped
                        // rather than emptying the filter.
                        if ((!string.IsNullOrWhiteSpace(sPart1)) && (!string.IsNullOrWhiteSpace(sPart2)))
                        {
                            switch (_match_conds_json["op"].ToString())
                            {
                                case "or":
                                    // The outer parentheses keep nesting intact, giving for
                                    // example (A OR (B AND C)).
                                    sResult = sResult + "("+ sPart1 + " OR " + sPart2 + ")";
                                    break;
                                case "and":
                                    sResult = sResult + "("+ sPart1 + " AND " + sPart2 + ")";
                                    break;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(sPart1))
                        {
                            sResult = sResult + sPart1;
                        }
                        else if (!string.IsNullOrWhiteSpace(sPart2))
                        {
                            sResult = sResult + sPart2;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                AVLog.Log(LogSource.OtherModels, "CreateFilterString Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
            return sResult;
        }
        /// <summary>
        /// Builds an exact-match clause for one leaf; an unrecognised filterName yields "".
        /// </summary>
        private string CreateFilterStringForEquality(string filterName, string filterValue, bool bNot)
        {
            string filterQueryPart = "";
            try
            {
                // Doubling single quotes keeps the value inside its quoted literal, so it's
                // becomes 'it''s'.
                filterValue = (filterValue ?? "").Replace("'", "''");

                if (bNot)
                {
                    // The opening "(NOT" here and the ")" appended at the end must stay paired; a
                    // leaf that adds no clause yields "" rather than "(NOT)".
                    filterQueryPart = filterQueryPart + "(NOT";
                }

                switch (filterName)
                {
                    case "from":
                        // The sender matches if either of two properties equals the value.
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:fromemail = '" + filterValue + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + filterValue + "')";
                        break;
                    case "to":
                        // The second property is compared with like and no wildcards, so it still
                        // needs the whole value.
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:to = '" + filterValue + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA6001F\" like '" + filterValue + "')";
                        break;
                    case "subject":
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:subject = '" + filterValue + "')";
                        break;
                    case "fileName":
                        // fileName uses ci_phrasematch in both builders, so eq and contain give
                        // the same clause.
                        filterQueryPart = filterQueryPart + "(\"http://schemas.microsoft.com/mapi/proptag/0x3704001F\" ci_phrasematch '" + filterValue + "')";
                        break;
                    case "content":
                        // Both flags false adds no clause, so the leaf contributes nothing.
                        if ((content_search_in_body == true) && (content_search_in_attachment == true))
                        {
                            filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:textdescription = '" + filterValue + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch '" + filterValue + "')";
                        }
                        else if (content_search_in_body == true)
                        {
                            filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:textdescription = '" + filterValue + "')";
                        }
                        else if (content_search_in_attachment == true)
                        {
                            filterQueryPart = filterQueryPart + "(\"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch '" + filterValue + "')";
                        }
                        break;
                    default:
                        break;
                }

                if (bNot)
                {
                    // Example: negated subject x gives "(NOT(urn:schemas:httpmail:subject =
                    // 'x'))"; if no clause was added, the bare "(NOT" is replaced by "".
                    filterQueryPart = filterQueryPart == "(NOT" ? "" : filterQueryPart + ")";
                }
            }
            catch (Exception ex)
            {
                AVLog.Log(LogSource.OtherModels, "CreateFilterStringForEquality Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
            return filterQueryPart;
        }
        /// <summary>
        /// Same shape as the equality builder, but from, to, subject and body text use like with %
        /// on both sides; fileName and attachment clauses are unchanged.
        /// </summary>
        private string CreateFilterStringForContains(string filterName, string filterValue, bool bNot)
        {
            string filterQueryPart = "";
            try
            {
                filterValue = (filterValue ?? "").Replace("'", "''");

                if (bNot)
                {
                    filterQueryPart = filterQueryPart + "(NOT";
                }

                switch (filterName)
                {
                    case "from":
                        // Example: value abc yields like '%abc%', matching any sender address that
                        // contains abc.
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:fromemail like '%" + filterValue + "%' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" like '%" + filterValue + "%')";
                        break;
                    case "to":
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:to like '%" + filterValue + "%' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA6001F\" like '%" + filterValue + "%')";
                        break;
                    case "subject":
                        filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:subject like '%" + filterValue + "%')";
                        break;
                    case "fileName":
                        filterQueryPart = filterQueryPart + "(\"http://schemas.microsoft.com/mapi/proptag/0x3704001F\" ci_phrasematch '" + filterValue + "')";
                        break;
                    case "content":
                        // As in the equality builder, both flags false leaves this leaf empty.
                        if ((content_search_in_body ==true) && (content_search_in_attachment == true))
                        {
                            filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:textdescription like '%" + filterValue + "%' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch '" + filterValue + "')";
                        }else if(content_search_in_body== true)
                        {
                            filterQueryPart = filterQueryPart + "(urn:schemas:httpmail:textdescription like '%" + filterValue + "%')";
                        }else if (content_search_in_attachment == true)
                        {
                            filterQueryPart = filterQueryPart + "(\"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch '" + filterValue + "')";
                        }
                        break;
                    default:
                        break;
                }

                if (bNot)
                {
                    // Keeps the "(NOT" prefix and its closing parenthesis paired, as in the
                    // equality builder.
                    filterQueryPart = filterQueryPart == "(NOT" ? "" : filterQueryPart + ")";
                }
            }
            catch (Exception ex)
            {
                AVLog.Log(LogSource.OtherModels, "CreateFilterStringForContains Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
            return filterQueryPart;
        }
    }
}
