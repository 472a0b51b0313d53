/*
 * Serves a home-care advice service's data calls. Each public method runs one stored procedure
 * through SqlHelper, using the "ConnectionString" entry from configuration. It turns the returned
 * rows into string-keyed dictionaries or wrapper objects and hands them to WriteJson, which
 * returns UTF-8 JSON in a MemoryStream. Many calls come in two forms. One reads a raw request body
 * made of '/'-separated "name=value" segments, picked by position. The other takes a typed request
 * object. getFeedBack, getIdeas, getTips and getRoutineTask also record the request address and
 * the JSON answer through sp_WebserviceList. For that they read OperationContext.Current, so they
 * must run inside a WCF operation. The class holds no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ATPLDAL;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using System.ServiceModel.Web;
using HomeCareLibrary.Core.DataContracts;
using HomeCareLibrary.Core;
using HomeCareLibrary.Core.JsonObjects;

namespace MellaNor
{
    /// <summary>
    /// Data Access
    /// </summary>
    public class DataAccess
    {

        /// <summary>
        /// Returns every feature row stored for one user and home number as a flat dictionary
        /// wrapped in DataWrapper. Each row contributes four numbered keys (user_id, home_number,
        /// featurestring, dwelling_type). A missing or empty column becomes "No Information". An
        /// empty result gives an empty dictionary, not an error.
        /// </summary>
        public static Stream getApp_PES_GetFeaturesByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> Featurestring = new Dictionary<string, string>();
            DataTable dtResults = new DataTable();
            // Both values go as typed Int parameters, taken straight from the request object, so
            // no text parsing is involved in this overload.
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;
			// Only the first table of the returned DataSet is read. Any further result sets the
			// procedure produces are ignored.
			dtResults = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetFeaturesByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtResults.Rows.Count > 0)
            {
                // The counter starts at 1 but is raised before any key is built, so the first
                // row's keys end in 2 (user_id2, home_number2, …), the second row's in 3, and so
                // on. A client must not expect a suffix of 1.
                int i = 1;
                foreach (DataRow drFeaturestring in dtResults.Rows)
                {
                    i++;
                    // The Columns.Contains test lets the procedure omit a column without an
                    // exception. A database NULL prints as an empty string, so it also falls into
                    // the "No Information" branch.
                    if (drFeaturestring.Table.Columns.Contains("user_id") && drFeaturestring["user_id"].ToString() != "")
                    {
                        Featurestring.Add("user_id" + i, drFeaturestring["user_id"].ToString());
                    }
                    else
                    {
                        Featurestring.Add("user_id" + i, "No Information");
                    }
                    if (drFeaturestring.Table.Columns.Contains("home_number") && drFeaturestring["home_number"].ToString() != "")
                    {
                        Featurestring.Add("home_number" + i, drFeaturestring["home_number"].ToString());
                    }
                    else
                    {
                        Featurestring.Add("home_number" + i, "No Information");
                    }

                    if (drFeaturestring.Table.Columns.Contains("featurestring") && drFeaturestring["featurestring"].ToString() != "")
                    {
                        // Apostrophes are removed from the feature string before it is returned,
                        // so a stored value of a'b,c is sent as ab,c. The other three columns are
                        // passed through unchanged.
                        Featurestring.Add("featurestring" + i, drFeaturestring["featurestring"].ToString().Replace("'", ""));
                    }
                    else
                    {
                        Featurestring.Add("featurestring" + i, "No Information");
                    }
                    if (drFeaturestring.Table.Columns.Contains("dwelling_type") && drFeaturestring["dwelling_type"].ToString() != "")
                    {
                        Featurestring.Add("dwelling_type" + i, drFeaturestring["dwelling_type"].ToString());
                    }
                    else
                    {
                        Featurestring.Add("dwelling_type" + i, "No Information");
                    }
                }
            }

            // The dictionary is serialized inside DataWrapper, so the JSON shape is whatever that
            // wrapper type produces around the key/value map.
            return WriteJson(new DataWrapper<Dictionary<string, string>>(Featurestring));
        }

        /// <summary>
        /// Stores one feedback text through sp_User and answers with "success" or "Fail". It then
        /// writes a log entry holding the request address and that same JSON answer. The log write
        /// happens only after the feedback call has returned, and an exception from either
        /// procedure propagates to the caller.
        /// </summary>
        public static Stream getFeedBack(String feedback)
        {
            //Filling web service Info
            String DatRecv=String.Empty;
            SqlParameter[] objSQLParam = new SqlParameter[3];
            objSQLParam[0] = new SqlParameter("@op", SqlDbType.Int);
            // Operation code 13 selects, inside sp_User, the branch that handles feedback; the
            // same procedure is driven by other codes elsewhere.
            objSQLParam[0].Value = 13;
            objSQLParam[1] = new SqlParameter("@Result", SqlDbType.Int);
            objSQLParam[1].Direction = ParameterDirection.Output;
            objSQLParam[2] = new SqlParameter("@FeedBack", SqlDbType.NVarChar);
            objSQLParam[2].Value = feedback;
            SqlHelper.ExecuteNonQuery(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_User", objSQLParam);
            // The output parameter is read only after ExecuteNonQuery returns. A value of 1 gives
            // "success", and any other number gives "Fail".
            if (Convert.ToInt32(objSQLParam[1].Value) == 1)
                DatRecv = "success";
            else
                DatRecv = "Fail";
            // The To header holds the address the client sent the request to. It is stored as the
            // "data requested" part of the log row; the feedback text itself is not repeated
            // there.
            string DataRequested = Convert.ToString(System.ServiceModel.OperationContext.Current.RequestContext.RequestMessage.Headers.To);
            string ServicesName = "getFeedBack";
            string DataReceived = String.Empty;
            // The answer is serialized once just to obtain its text for the log. The reader is
            // disposed with the using block, and the stream finally returned is a fresh
            // serialization of the same value.
            using (StreamReader responseStream = new StreamReader(WriteJson(new ResultWrapper<String>(DatRecv)), Encoding.Default))
            {
                String responseString = responseStream.ReadToEnd();
                DataReceived = responseString;
            }
            //Filling the method request and response details
            objSQLParam = new SqlParameter[5];
            // Operation code 1 on sp_WebserviceList records one call: the service name, the
            // requested address and the JSON text that was produced.
            objSQLParam[0] = new SqlParameter("@op", SqlDbType.Int);
            objSQLParam[0].Value = 1;
            objSQLParam[1] = new SqlParameter("@WebServiceName", SqlDbType.VarChar);
            objSQLParam[1].Value = ServicesName;
            objSQLParam[2] = new SqlParameter("@DataRequested", SqlDbType.VarChar);
            objSQLParam[2].Value = DataRequested;
            objSQLParam[3] = new SqlParameter("@Result", SqlDbType.Int);
            objSQLParam[3].Direction = ParameterDirection.Output;
            objSQLParam[4] = new SqlParameter("@DataRecived", SqlDbType.VarChar);
            objSQLParam[4].Value = DataReceived;
            SqlHelper.ExecuteNonQuery(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_WebserviceList", objSQLParam);
            // A new stream is needed here because the first one was consumed and closed when its
            // text was read for the log.
            return WriteJson(new ResultWrapper<String>(DatRecv));
        }

        /// <summary>
        /// Picks up to seven idea rows from sp_Ideas and drops those whose excluded features appear
        /// in the caller's feature string. It returns them together with an end-of-results flag,
        /// after logging the request and the answer. The body must hold at least eight
        /// '/'-separated "name=value" segments, read by position:
        /// dwelling/priority/knowledge/location, features, goals, turn-offs, start month, start
        /// year, requested month, requested year.
        /// </summary>
        public static Stream getIdeas(System.IO.Stream stream)
        {
            String[] working_string, Temp;
            int index;
            // Each name here must exist as a column in the first result table, since every one is
            // read by name for each kept row. The same array fixes the key names and the key order
            // of every returned idea dictionary.
            String[] IDEA_FIELDS = {"idea_code", "display_icon_code", "idea_title", "idea_content", "idea_timing", "idea_score", "idea_priority", "idea_type",
                                    "idea_benefit_content", "idea_energy_savings_score", "idea_energy_savings_content", "idea_cost_score", 
                                    "idea_more_info_link", "idea_knowledge_level","TGMS","benefits_str","idea_excluded_features"};
            // Caps the answer at seven ideas. It is also the threshold that decides whether
            // end_of_results is "yes": fewer than seven rows means the list is complete.
            int selected_result_counter = 7;
            String end_of_results = "no";

            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();

            // Segment names are not checked, only positions. For "A=x/B=y/...", Temp[1] of the
            // first segment is "x". A segment without '=' makes Temp[1] throw
            // IndexOutOfRangeException. A value that itself holds '/' or '=' is cut short at that
            // character.
            working_string = strResults.Split('/');
            Temp = working_string[0].Split('=');
            String _dwellPriorityKLLoc = Temp[1];
            Temp = working_string[1].Split('=');
            String _featureString = Temp[1];
            Temp = working_string[2].Split('=');
            String _psGoalString = Temp[1];
            Temp = working_string[3].Split('=');
            String _turnOffs = Temp[1];
            Temp = working_string[4].Split('=');
            String _startMonth = Temp[1];
            Temp = working_string[5].Split('=');
            String _startYear = Temp[1];
            Temp = working_string[6].Split('=');
            String _requestedMonth = Temp[1];
            Temp = working_string[7].Split('=');
            String _requestedYear = Temp[1];
            Boolean includetargets = false;
            // index is the last filled slot, so -1 means "nothing stored yet". The small-result
            // loop raises it before writing, which makes the first kept idea land in slot 0.
            index = -1;
            DataSet ds = new DataSet();

            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@dwell_priority_kl_loc", SqlDbType.NVarChar);
            objSQLParam[0].Value = _dwellPriorityKLLoc;
            objSQLParam[1] = new SqlParameter("@feature_string", SqlDbType.NVarChar);
            objSQLParam[1].Value = _featureString;
            objSQLParam[2] = new SqlParameter("@ps_goal_string", SqlDbType.NVarChar);
            objSQLParam[2].Value = _psGoalString;
            objSQLParam[3] = new SqlParameter("@turn_offs", SqlDbType.NVarChar);
            objSQLParam[3].Value = _turnOffs;
            // Month and year are sent as strings in Int-typed parameters. SqlClient converts them
            // when the command runs, so a non-numeric segment fails at that point rather than
            // here.
            objSQLParam[4] = new SqlParameter("@startmonth", SqlDbType.Int);
            objSQLParam[4].Value = _startMonth;
            objSQLParam[5] = new SqlParameter("@startyear", SqlDbType.Int);
            objSQLParam[5].Value = _startYear;
            objSQLParam[6] = new SqlParameter("@requestedmonth", SqlDbType.Int);
            objSQLParam[6].Value = _requestedMonth;
            objSQLParam[7] = new SqlParameter("@requestedyear", SqlDbType.Int);
            objSQLParam[7].Value = _requestedYear;
            ds = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_Ideas", objSQLParam);
            Dictionary<string, string>[] results;
            // The array always has seven slots. When fewer ideas survive the exclusion test, the
            // remaining slots stay null and are serialized as JSON nulls.
            results = new Dictionary<string, string>[selected_result_counter];

            // With fewer than seven rows, every row is scanned and end_of_results becomes "yes".
            // Example: three rows with row 1 excluded give index −1→0 for row 0 and 0→1 for row 2,
            // so slots 0 and 1 are filled and slots 2 to 6 are null.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count < selected_result_counter)
            {
                end_of_results = "yes";
                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                { //Start Reading from Top
                    includetargets = false;
                    // A blank excluded-features value means the idea is never filtered out.
                    // Otherwise isInclude decides, and a true result means the idea is skipped.
                    string featureString = ds.Tables[0].Rows[j]["idea_excluded_features"].ToString().Trim();
                    if (featureString.Length > 0)
                        includetargets = isInclude(working_string[1].Split('='), featureString);
                    if (!includetargets)
                    {
                        index++;
                        results[index] = new Dictionary<string, string>();
                        for (int i = 0; i < IDEA_FIELDS.Length; i++)
                            results[index].Add(IDEA_FIELDS[i], ds.Tables[0].Rows[j][IDEA_FIELDS[i]].ToString());
                    }
                }
            }
            else
                index = 0;

            // Seven or more rows reach this branch with index already set to 0 by the else above,
            // so slots are filled from 0 upward. end_of_results stays "no" even if exclusions
            // leave fewer than seven ideas.
            if (ds.Tables[0].Rows.Count >= selected_result_counter)
            {

                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                {
                    // The inner loop moves through rows itself until seven ideas are stored or the
                    // rows run out. Example: nine rows with rows 2 and 4 excluded store rows
                    // 0,1,3,5,6,7,8 and stop with index 7. After that, the outer for loop only
                    // advances j, because the while condition is already false.
                    while ((index < selected_result_counter) && (j < ds.Tables[0].Rows.Count))
                    {
                        includetargets = false;
                        string featureString = ds.Tables[0].Rows[j]["idea_excluded_features"].ToString().Trim();
                        if (featureString.Length > 0)
                            includetargets = isInclude(working_string[1].Split('='), featureString);
                        if (!includetargets)
                        {
                            results[index] = new Dictionary<string, string>();
                            for (int i = 0; i < IDEA_FIELDS.Length; i++)
                                results[index].Add(IDEA_FIELDS[i], ds.Tables[0].Rows[j][IDEA_FIELDS[i]].ToString());
                            index++;
                            // Both counters move on a kept row, but only j moves on an excluded
                            // one. index therefore always equals the number of ideas stored in
                            // this branch.
                            j++;// increment counters
                        }
                        else
                            j++;
                    }
                }
            }
            else if (ds.Tables[0].Rows.Count == 0)
            {
                // An empty table also passes the first branch (0 < 7) without storing anything.
                // This replaces the seven-slot array with a single placeholder idea in which every
                // field reads "No Information", while end_of_results stays "yes".
                results = new Dictionary<string, string>[]{new Dictionary<string, string>()};
                for (int i = 0; i < IDEA_FIELDS.Length; i++)
                    results[0].Add(IDEA_FIELDS[i], "No Information");
            }

            //Filling web service info
            string Host = Convert.ToString(System.ServiceModel.OperationContext.Current.RequestContext.RequestMessage.Headers.To);
            // This name is what the log table records for the call. It is not sent back to the
            // client.
            string serviceName = "getIdeas";
            string DataRequested = "";

            // "(null)" from the client is logged as "no". The stored procedure has already
            // received the original "(null)", because this replacement happens after the query.
            if (_turnOffs == "(null)")
            {
                _turnOffs = "no";
                // The logged request rebuilds the eight inputs with fixed labels (DwellingInfo,
                // Featurestring, …) after the host address. Those labels do not depend on the
                // names the client actually used in its segments.
                DataRequested = Host + "/DwellingInfo=" + _dwellPriorityKLLoc + "/Featurestring=" + _featureString + "/GoalString=" + _psGoalString + "/TurnOffsString=" + _turnOffs + "/StartMonth=" + _startMonth + "/StartYear=" + _startYear + "/RequestedMonth=" + _requestedMonth + "/RequestedYear=" + _requestedYear ;
            }
            else
            {
                DataRequested = Host + "/DwellingInfo=" + _dwellPriorityKLLoc + "/Featurestring=" + _featureString + "/GoalString=" + _psGoalString + "/TurnOffsString=" + _turnOffs + "/StartMonth=" + _startMonth + "/StartYear=" + _startYear + "/RequestedMonth=" + _requestedMonth + "/RequestedYear=" + _requestedYear;
            }

            String responseString = string.Empty;
            String DataReceived = string.Empty;
            // The log stores the results wrapped in DataWrapper, without the end-of-results flag.
            // The logged text is therefore not byte-for-byte what the client receives.
            using (StreamReader responseStream = new StreamReader(WriteJson(new DataWrapper<Dictionary<string, string>[]>(results)), Encoding.Default))
            {
                responseString = responseStream.ReadToEnd();

            }
            DataReceived = responseString;
            //Filling the method request and response details
            objSQLParam = new SqlParameter[5];
            objSQLParam[0] = new SqlParameter("@op", SqlDbType.Int);
            objSQLParam[0].Value = 1;
            objSQLParam[1] = new SqlParameter("@WebServiceName", SqlDbType.VarChar);
            objSQLParam[1].Value = serviceName;
            objSQLParam[2] = new SqlParameter("@DataRequested", SqlDbType.VarChar);
            objSQLParam[2].Value = DataRequested;
            objSQLParam[3] = new SqlParameter("@Result", SqlDbType.Int);
            objSQLParam[3].Direction = ParameterDirection.Output;
            objSQLParam[4] = new SqlParameter("@DataRecived", SqlDbType.VarChar);
            objSQLParam[4].Value = DataReceived;
            SqlHelper.ExecuteNonQuery(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_WebserviceList", objSQLParam);
            // The client gets both the "yes"/"no" flag and the idea array, including any null
            // slots, in one EndOfResultsWrapper.
            return WriteJson(new EndOfResultsWrapper<string, Dictionary<string, string>[]>(end_of_results, results)); 
        }

        /// <summary>
        /// Parses the same eight-segment body as getIdeas (dwelling info, features, goals,
        /// turn-offs, start month/year, requested month/year) by position. It then hands the values
        /// to the string overload, so both entry points share one query, filter and log path.
        /// </summary>
        public static Stream getTips(Stream stream)
        {
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] working_string, Temp;

            working_string = strResults.Split('/');
            Temp = working_string[0].Split('=');
            String _dwellPriorityKLLoc = Temp[1];
            Temp = working_string[1].Split('=');
            String _featureString = Temp[1];
            Temp = working_string[2].Split('=');
            String _psGoalString = Temp[1];
            Temp = working_string[3].Split('=');
            String _turnOffs = Temp[1];
            Temp = working_string[4].Split('=');
            String _startMonth = Temp[1];
            Temp = working_string[5].Split('=');
            String _startYear = Temp[1];
            Temp = working_string[6].Split('=');
            String _requestedMonth = Temp[1];
            Temp = working_string[7].Split('=');
            String _requestedYear = Temp[1];

            // All values are forwarded as raw strings, including months and years. Their
            // conversion to integers happens only when the stored procedure runs.
            return getTips(_dwellPriorityKLLoc, _featureString, _psGoalString, _turnOffs, _startMonth, _startYear, _requestedMonth, _requestedYear);
        }
        /// <summary>
        /// Selects up to seven monthly tips from sp_Tips for the given inputs and drops those
        /// excluded by the caller's features. It logs the call under "monthlytips" and returns the
        /// tips with an end-of-results flag. This overload can be called directly with
        /// already-split values.
        /// </summary>
        public static Stream getTips(String _dwellPriorityKLLoc, String _featureString, String _psGoalString, String _turnOffs, String _startMonth, String _startYear, String _requestedMonth, String _requestedYear)
        {
            // Every name must be a column of the tips table. The array also fixes the keys and
            // their order in each returned tip dictionary.
            String[] MONTHLYTIPS_FIELDS ={"tip_code", "display_icon_code", "tip_title", "tip_content", "tip_timing", "tip_priority", "tip_type", 
                                            "tip_benefit_content", "tip_energy_savings_score", "tip_energy_savings_content", "tip_cost_score", "tip_cost_content", 
                                            "tip_more_info_link", "tip_knowledge_level", "tip_score","TGMS","benefits_str"};
            int selected_result_counter = 7;
            String end_of_results = "no";

            DataSet ds = new DataSet();
            Boolean includetargets = false;
            // counter plays the same role as index in getIdeas: -1 means empty, and it is raised
            // before the write in the small-result branch.
            int counter = -1;

            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@dwell_priority_kl_loc", SqlDbType.NVarChar);
            objSQLParam[0].Value = _dwellPriorityKLLoc;
            objSQLParam[1] = new SqlParameter("@feature_string", SqlDbType.NVarChar);
            objSQLParam[1].Value = _featureString;
            objSQLParam[2] = new SqlParameter("@ps_goal_string", SqlDbType.NVarChar);
            objSQLParam[2].Value = _psGoalString;
            objSQLParam[3] = new SqlParameter("@turn_offs", SqlDbType.NVarChar);
            objSQLParam[3].Value = _turnOffs;
            objSQLParam[4] = new SqlParameter("@startmonth", SqlDbType.Int);
            objSQLParam[4].Value = _startMonth;
            objSQLParam[5] = new SqlParameter("@startyear", SqlDbType.Int);
            objSQLParam[5].Value = _startYear;
            objSQLParam[6] = new SqlParameter("@requestedmonth", SqlDbType.Int);
            objSQLParam[6].Value = _requestedMonth;
            objSQLParam[7] = new SqlParameter("@requestedyear", SqlDbType.Int);
            objSQLParam[7].Value = _requestedYear;

            ds = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_Tips", objSQLParam);
            Dictionary<string, string>[] results;
            results = new Dictionary<string, string>[selected_result_counter];

            // Fewer than seven rows means the complete list fits, so end_of_results becomes "yes"
            // and every row is tested for exclusion.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count < selected_result_counter)
            {
                end_of_results = "yes";
                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                { //Start Reading from Top
                    includetargets = false;
                    string featureString = ds.Tables[0].Rows[j]["tip_excluded_features"].ToString().Trim();
                    if (featureString.Length > 0)
                        includetargets = _featureString.Contains(featureString);
                    if (!includetargets)
                    {
                        counter = counter + 1;
                        results[counter] = new Dictionary<string, string>();
                        for (int i = 0; i < MONTHLYTIPS_FIELDS.Length; i++)
                            results[counter].Add(MONTHLYTIPS_FIELDS[i], ds.Tables[0].Rows[j][MONTHLYTIPS_FIELDS[i]].ToString());
                    }
                }
            }
            else
                counter = 0;

            // Seven or more rows: the while loop takes rows in order, skips excluded ones and
            // stops once seven tips are stored or the rows are used up. end_of_results stays "no"
            // in either case.
            if (ds.Tables[0].Rows.Count >= selected_result_counter)
            {
                int j = 0;
                // Example: eight rows with row 0 excluded store rows 1 to 7 into slots 0 to 6, and
                // the loop ends with counter 7 and j 8.
                while (counter < selected_result_counter && j < ds.Tables[0].Rows.Count)
                {
                    includetargets = false;
                    string featureString = ds.Tables[0].Rows[j]["tip_excluded_features"].ToString().Trim();
                    if (featureString.Length > 0)
                        includetargets = _featureString.Contains(featureString);
                    if (!includetargets)
                    {
                        results[counter] = new Dictionary<string, string>();
                        for (int i = 0; i < MONTHLYTIPS_FIELDS.Length; i++)
                            results[counter].Add(MONTHLYTIPS_FIELDS[i], ds.Tables[0].Rows[j][MONTHLYTIPS_FIELDS[i]].ToString().Trim());
                        counter = counter + 1;
                        j=j+1; //increment counters
                    }
                    else
                    {
                        j = j + 1;
                    }
                }
            }

            else if (ds.Tables[0].Rows.Count == 0)
            {
                // An empty table has already been marked "yes" by the first branch. Here the seven
                // null slots are replaced with one placeholder tip whose fields all read "No
                // Information".
                results = new Dictionary<string, string>[]{new Dictionary<string, string>()};
                for (int i = 0; i < MONTHLYTIPS_FIELDS.Length; i++)
                    results[0].Add(MONTHLYTIPS_FIELDS[i], "No Information");
            }

            //Filling Web servcie info
            string Host = Convert.ToString(System.ServiceModel.OperationContext.Current.RequestContext.RequestMessage.Headers.To);
            string serviceName = "monthlytips";
            string DataRequested = "";

            // The replacement affects only the logged text; sp_Tips was called earlier with the
            // original value.
            if (_turnOffs == "(null)")
            {
                _turnOffs = "no";
            }
            // The log line puts the host address first and then the eight inputs with fixed
            // labels, in the order they were parsed.
            DataRequested = Host + "/DwellingInfo=" + _dwellPriorityKLLoc + "/Featurestring=" + _featureString + "/GoalString=" + _psGoalString + "/TurnOffsString=" + _turnOffs + "/StartMonth=" + _startMonth + "/StartYear=" + _startYear + "/RequestedMonth=" + _requestedMonth + "/RequestedYear=" + _requestedYear ;
            string responseString = string.Empty;
            String DataReceived = string.Empty;
            // The log receives the DataWrapper form without the flag, while the caller receives
            // EndOfResultsWrapper.
            using (StreamReader responseStream = new StreamReader(WriteJson(new DataWrapper<Dictionary<string, string>[]>(results)), Encoding.Default))
            {
                responseString = responseStream.ReadToEnd();

            }
            DataReceived = responseString;
            //Filling the method request and response details
            objSQLParam = new SqlParameter[5];
            objSQLParam[0] = new SqlParameter("@op", SqlDbType.Int);
            objSQLParam[0].Value = 1;
            objSQLParam[1] = new SqlParameter("@WebServiceName", SqlDbType.VarChar);
            objSQLParam[1].Value = serviceName;
            objSQLParam[2] = new SqlParameter("@DataRequested", SqlDbType.VarChar);
            objSQLParam[2].Value = DataRequested;
            objSQLParam[3] = new SqlParameter("@Result", SqlDbType.Int);
            objSQLParam[3].Direction = ParameterDirection.Output;
            objSQLParam[4] = new SqlParameter("@DataRecived", SqlDbType.VarChar);
            objSQLParam[4].Value = DataReceived;
            SqlHelper.ExecuteNonQuery(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_WebserviceList", objSQLParam);
            return WriteJson(new EndOfResultsWrapper<string, Dictionary<string, string>[]>(end_of_results, results));
        }


        /// <summary>
        /// Returns every routine task for a user's home that is not excluded by the caller's
        /// features. Unlike ideas and tips, there is no seven-row cap. The body needs ten
        /// positional segments: the eight shared with getIdeas plus user id and home number. The
        /// call is logged through sp_WebserviceList before the answer is returned.
        /// </summary>
        public static Stream getRoutineTask(System.IO.Stream stream)
        {

            String[] ROUTINETASK_FIELDS ={"task_code", "display_icon_code", "rc_task_title", "rc_task_content", "rc_rec_timing", "rc_priority", "rc_type", 
                                        "rc_benefit_content", "rc_energy_savings_score", "rc_energy_savings_content", "rc_cost_score", "rc_cost_content", 
                                        "rc_more_info_link", "rc_knowledge_level", "rc_cycle_timing", "rc_timing_months","TGMS","benefits_str"};
            Dictionary<string, string>[] results;

            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();

            // Segments are taken by position, as in the other parsers. A body with fewer than ten
            // segments throws IndexOutOfRangeException when the ninth or tenth is read.
            String[] workingString = strResults.Split('/');

            String[] Temp;
            Temp = workingString[0].Split('=');
            String _dwellPriorityKLLoc = Temp[1];
            Temp = workingString[1].Split('=');
            String _featureString = Temp[1];
            Temp = workingString[2].Split('=');
            String _psGoalString = Temp[1];
            Temp = workingString[3].Split('=');
            String _turnOffs = Temp[1];
            Temp = workingString[4].Split('=');
            String _startMonth = Temp[1];
            Temp = workingString[5].Split('=');
            String _startYear = Temp[1];
            Temp = workingString[6].Split('=');
            String _requestedMonth = Temp[1];
            Temp = workingString[7].Split('=');
            String _requestedYear = Temp[1];
            // User id and home number travel as strings into Int parameters, so non-numeric text
            // fails when sp_Routinetask is executed.
            Temp = workingString[8].Split('=');
            String userID = Temp[1];
            Temp = workingString[9].Split('=');
            String paramHomeNumber = Temp[1];

            String end_of_results = "no";

            DataSet ds = new DataSet();
            Boolean includetargets = false;
            // counter starts at 0 here and is raised after each write, so it always equals the
            // number of tasks stored so far.
            int counter = 0;

            SqlParameter[] objSQLParam = new SqlParameter[10];
            objSQLParam[0] = new SqlParameter("@dwell_priority_kl_loc", SqlDbType.NVarChar);
            objSQLParam[0].Value = _dwellPriorityKLLoc;
            objSQLParam[1] = new SqlParameter("@feature_string", SqlDbType.NVarChar);
            objSQLParam[1].Value = _featureString;
            objSQLParam[2] = new SqlParameter("@ps_goal_string", SqlDbType.NVarChar);
            objSQLParam[2].Value = _psGoalString;
            objSQLParam[3] = new SqlParameter("@turn_offs", SqlDbType.NVarChar);
            objSQLParam[3].Value = _turnOffs;
            objSQLParam[4] = new SqlParameter("@startmonth", SqlDbType.Int);
            objSQLParam[4].Value = _startMonth;
            objSQLParam[5] = new SqlParameter("@startyear", SqlDbType.Int);
            objSQLParam[5].Value = _startYear;
            objSQLParam[6] = new SqlParameter("@requestedmonth", SqlDbType.Int);
            objSQLParam[6].Value = _requestedMonth;
            objSQLParam[7] = new SqlParameter("@requestedyear", SqlDbType.Int);
            objSQLParam[7].Value = _requestedYear;
            objSQLParam[8] = new SqlParameter("@user_ID", SqlDbType.Int);
            objSQLParam[8].Value = userID;
            objSQLParam[9] = new SqlParameter("@home_number", SqlDbType.Int);
            objSQLParam[9].Value = paramHomeNumber;
            ds = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_Routinetask", objSQLParam);

            // When the table has rows, the array is first sized to the full row count, so no task
            // is ever dropped for lack of space.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                results = new Dictionary<string, string>[ds.Tables[0].Rows.Count];
                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                {
                    includetargets = false;
                    int k = 0;
                    string _RcExcludedFeatures = ds.Tables[0].Rows[j]["rc_excluded_features"].ToString().Trim();

                    if (_RcExcludedFeatures.Length > 0)
                    {
                        // The excluded features are split on commas, and each trimmed entry is
                        // searched for in the caller's feature string. The loop stops at the first
                        // hit. Example: "12, 40" against "3,40,7" misses on "12" and hits on "40",
                        // so the task is skipped.
                        String[] workingString1 = _RcExcludedFeatures.Split(',');
                        while (k < workingString1.Length && includetargets == false)
                        {
                            // Matching is by substring, so an entry "4" also matches a feature
                            // string that contains "40". An empty entry, as left by a trailing
                            // comma, matches any string, because IndexOf of an empty string
                            // returns 0.
                            if (_featureString.IndexOf(workingString1[k].Trim()) >= 0)
                            {
                                includetargets = true;
                            }
                            else
                            {
                                k++;
                            }

                        }

                    }
                    if (!includetargets)
                    {
                        results[counter] = new Dictionary<string, string>();
                        for (int i = 0; i < ROUTINETASK_FIELDS.Length; i++)
                            results[counter].Add(ROUTINETASK_FIELDS[i], ds.Tables[0].Rows[j][ROUTINETASK_FIELDS[i]].ToString());
                        counter = counter + 1;
                    }

                }
                // If every row was excluded, counter is 0 and the array becomes empty, so the
                // client gets an empty list rather than the "No Information" placeholder.
                Array.Resize(ref results, counter); // no empty places for the excluded rows
            }
            else
            {
                // This placeholder appears only when the procedure returned no rows at all, or no
                // table. Each field of the single task reads "No Information".
                results = new Dictionary<string, string>[]{new Dictionary<string, string>()};
                for (int i = 0; i < ROUTINETASK_FIELDS.Length; i++)
                    results[0].Add(ROUTINETASK_FIELDS[i], "No Information");
            }
            //Filling the Web service Information
            string ShortHost = Convert.ToString(System.ServiceModel.OperationContext.Current.RequestContext.RequestMessage.Headers.To);
            string serviceName = "getRoutineTask";
            // Unlike the ideas and tips logs, the turn-off value is logged exactly as received.
            // The user id and home number are appended as two more labelled parts.
            String DataRequested = ShortHost + "/DwellingInfo=" + _dwellPriorityKLLoc + "/Featurestring=" + _featureString + "/GoalString=" +
                            _psGoalString + "/TurnOffsString=" + _turnOffs + "/StartMonth=" +
                            _startMonth + "/StartYear=" + _startYear + "/RequestedMonth=" + _requestedMonth + "/RequestedYear=" + _requestedYear
                            + "/user_id=" + userID + "/home_number=" + paramHomeNumber;

            string responseString = string.Empty;
            String DataReceived = string.Empty;
            using (StreamReader responseStream = new StreamReader(WriteJson(new DataWrapper<Dictionary<string, string>[]>(results)), Encoding.Default))
            {
                responseString = responseStream.ReadToEnd();

            }
            DataReceived = responseString;
            //Filling the method request and response details
            objSQLParam = new SqlParameter[5];
            objSQLParam[0] = new SqlParameter("@op", SqlDbType.Int);
            objSQLParam[0].Value = 1;
            objSQLParam[1] = new SqlParameter("@WebServiceName", SqlDbType.VarChar);
            objSQLParam[1].Value = serviceName;
            objSQLParam[2] = new SqlParameter("@DataRequested", SqlDbType.VarChar);
            objSQLParam[2].Value = DataRequested;
            objSQLParam[3] = new SqlParameter("@Result", SqlDbType.Int);
            objSQLParam[3].Direction = ParameterDirection.Output;
            objSQLParam[4] = new SqlParameter("@DataRecived", SqlDbType.VarChar);
            objSQLParam[4].Value = DataReceived;
            SqlHelper.ExecuteNonQuery(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_WebserviceList", objSQLParam);
            // end_of_results is never changed in this method, so every answer carries "no"
            // whatever number of tasks it holds.
            return WriteJson(new EndOfResultsWrapper<string, Dictionary<string, string>[]>(end_of_results, results));
        }

        /// <summary>
        /// Returns true when any comma-separated entry of paramExclusionFeatures occurs as a
        /// substring of element 1 of paramFeatureString. getIdeas passes the feature segment split
        /// on '=', which is why element 1 is the value. A true result means the caller skips the
        /// item. Example: exclusions "7, 12" and features "3,12,20" give a miss on "7", then a hit
        /// on "12", so the result is true.
        /// </summary>
        public static bool isInclude(string[] paramFeatureString, String paramExclusionFeatures)
        {
            bool includetargets = false;
            bool sub = false;
            int k = 0;
            // Entries are trimmed before the search, so "7, 12" and "7,12" behave the same. An
            // empty entry, as from "7,", matches any string because IndexOf returns 0 for it.
            string[] workingString1 = paramExclusionFeatures.Split(',');
            while (k < workingString1.Length && sub == false)
            {
                // paramFeatureString must have at least two elements. A feature segment without
                // '=' reaches here as a one-element array and throws IndexOutOfRangeException.
                if (paramFeatureString[1].IndexOf(workingString1[k].Trim()) >= 0)
                {
                    includetargets = true;
                    sub = true;
                }
                else
                {
                    k++;
                }

            }
            // includetargets and sub are always set together, so the result is simply whether the
            // loop stopped on a hit.
            return includetargets;
        }

        /// <summary>
        /// Handles the first app login from a raw body and returns the account and sponsor details
        /// as a flat dictionary of strings wrapped in DataWrapper. The body is read by position:
        /// user name, password, promo code, four alert settings and a ninth segment. All nine must
        /// be present, or the reads throw IndexOutOfRangeException.
        /// </summary>
        public static Stream getApp_Initial_Login(System.IO.Stream stream)
        {
            DataTable dtInitialLoginDetails = new DataTable();
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramKLName, paramAppUserName, paramAppPassword, paramAppPromoCode, paramAppMoAlertWeek, paramAppMoAlertDay, paramAppMoAlertHour, paramAppMoAlertBadge, paramAppMoAlertPopup;

            // Each paramX array holds [name, value], and only element 1 is passed on to the
            // procedure.
            workingString = strResults.Split('/');
            paramAppUserName = workingString[0].Split('=');
            paramAppPassword = workingString[1].Split('=');
            paramAppPromoCode = workingString[2].Split('=');
            paramAppMoAlertWeek = workingString[3].Split('=');
            paramAppMoAlertDay = workingString[4].Split('=');
            paramAppMoAlertHour = workingString[5].Split('=');
            paramAppMoAlertBadge = workingString[6].Split('=');
            paramAppMoAlertPopup = workingString[7].Split('=');
            paramKLName = workingString[8].Split('=');
            Dictionary<string, string> Initiallogindetails = new Dictionary<string, string>();
            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = paramAppUserName[1];
            objSQLParam[1] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[1].Value = paramAppPassword[1];
            objSQLParam[2] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            // An empty promo segment such as "PromoCode=" yields "", which is sent as a database
            // NULL instead of an empty string.
            if (!string.IsNullOrEmpty(paramAppPromoCode[1]))
                objSQLParam[2].Value = paramAppPromoCode[1];
            else
                objSQLParam[2].Value = DBNull.Value;
            objSQLParam[3] = new SqlParameter("@paramAppMoAlertWeek", SqlDbType.Int);
            objSQLParam[3].Value = paramAppMoAlertWeek[1];
            objSQLParam[4] = new SqlParameter("@paramAppMoAlertDay", SqlDbType.Int);
            objSQLParam[4].Value = paramAppMoAlertDay[1];
            objSQLParam[5] = new SqlParameter("@paramAppMoAlertHour", SqlDbType.Int);
            objSQLParam[5].Value = paramAppMoAlertHour[1];
            objSQLParam[6] = new SqlParameter("@paramAppMoAlertBadge", SqlDbType.Int);
            objSQLParam[6].Value = paramAppMoAlertBadge[1];
            objSQLParam[7] = new SqlParameter("@paramAppMoAlertPopup", SqlDbType.Int);
            objSQLParam[7].Value = paramAppMoAlertPopup[1];
            // The four alert values are strings in Int parameters. SqlClient converts them when
            // sp_App_Initial_Login runs, and non-numeric text fails at that point.
            dtInitialLoginDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Initial_Login", objSQLParam).Tables[0];
            // Keys carry no row number, so the result table can usefully hold only one row. A
            // second row would make Add throw ArgumentException on the repeated "initiallogin"
            // key.
            foreach (DataRow drInitialLoginDetails in dtInitialLoginDetails.Rows)
            {
                // The test reads "initiallogin" and the value "InitialLogin". DataTable column
                // lookup ignores case when there is no exact match, so both find the same column.
                // A database NULL prints as "" and so becomes "No Information".
                if (drInitialLoginDetails["initiallogin"].ToString() != "")
                {
                    Initiallogindetails.Add("initiallogin", drInitialLoginDetails["InitialLogin"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("initiallogin", "No Information");
                }
                if (drInitialLoginDetails["user_id"].ToString() != "")
                {
                    Initiallogindetails.Add("user_id", drInitialLoginDetails["user_id"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("user_id", "No Information");
                }
                if (drInitialLoginDetails["sponsor"].ToString() != "")
                {
                    Initiallogindetails.Add("sponsor", drInitialLoginDetails["sponsor"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("sponsor", "No Information");
                }
                if (drInitialLoginDetails["welcome_image"].ToString() != "")
                {
                    Initiallogindetails.Add("welcome_image", drInitialLoginDetails["welcome_image"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("welcome_image", "No Information");
                }
                if (drInitialLoginDetails["welcome_image_chg_time"].ToString() != "")
                {
                    Initiallogindetails.Add("welcome_image_chg_time", drInitialLoginDetails["welcome_image_chg_time"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("welcome_image_chg_time", "No Information");
                }

                if (drInitialLoginDetails["iname_line"].ToString() != "")
                {
                    Initiallogindetails.Add("iname_line", drInitialLoginDetails["iname_line"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("iname_line", "No Information");
                }
                if (drInitialLoginDetails["icompany_name"].ToString() != "")
                {
                    Initiallogindetails.Add("icompany_name", drInitialLoginDetails["icompany_name"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("icompany_name", "No Information");
                }
                if (drInitialLoginDetails["iemail_address"].ToString() != "")
                {
                    Initiallogindetails.Add("iemail_address", drInitialLoginDetails["iemail_address"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("iemail_address", "No Information");
                }
                if (drInitialLoginDetails["iphone_number"].ToString() != "")
                {
                    Initiallogindetails.Add("iphone_number", drInitialLoginDetails["iphone_number"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("iphone_number", "No Information");
                }
                if (drInitialLoginDetails["itagline"].ToString() != "")
                {
                    Initiallogindetails.Add("itagline", drInitialLoginDetails["itagline"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("itagline", "No Information");
                }
                if (drInitialLoginDetails["ilogo_pic"].ToString() != "")
                {
                    Initiallogindetails.Add("ilogo_pic", drInitialLoginDetails["ilogo_pic"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("ilogo_pic", "No Information");
                }
                if (drInitialLoginDetails["iwebsite"].ToString() != "")
                {
                    Initiallogindetails.Add("iwebsite", drInitialLoginDetails["iwebsite"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("iwebsite", "No Information");
                }
                if (drInitialLoginDetails["spon_change_time"].ToString() != "")
                {
                    Initiallogindetails.Add("spon_change_time", drInitialLoginDetails["spon_change_time"].ToString());
                }
                else
                {
                    Initiallogindetails.Add("spon_change_time", "No Information");
                }
            }
           // Every column read above has no Contains check, so a procedure that omits any of them
           // makes the row indexer throw ArgumentException before any JSON is produced.
           return  WriteJson(new DataWrapper<Dictionary<string, string>>(Initiallogindetails));

        }

        /// <summary>
        /// Performs the same first login as the raw-body overload but from a SponsorData object. It
        /// returns an untyped dictionary, so absent values serialize as JSON null and user id as a
        /// number. The dictionary is serialized directly, without DataWrapper. When the login
        /// result column is empty, the answer holds only "initialLogin": null.
        /// </summary>
        public static Stream getApp_Initial_Login(SponsorData sponsorData)
        { 
            DataTable dtInitialLoginDetails = new DataTable();
            Dictionary<string, object> initialLoginDetails = new Dictionary<string, object>();
            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = sponsorData.userName;
            objSQLParam[1] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[1].Value = sponsorData.password;
            objSQLParam[2] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            // An empty or null promo code is sent as a database NULL, matching the raw-body
            // overload.
            if (!string.IsNullOrEmpty(sponsorData.promoCode))
                objSQLParam[2].Value = sponsorData.promoCode;
            else
                objSQLParam[2].Value = DBNull.Value;
            objSQLParam[3] = new SqlParameter("@paramAppMoAlertWeek", SqlDbType.Int);
            objSQLParam[3].Value = sponsorData.appMoAlertWeek;
            objSQLParam[4] = new SqlParameter("@paramAppMoAlertDay", SqlDbType.Int);
            objSQLParam[4].Value = sponsorData.appMoAlertDay;
            objSQLParam[5] = new SqlParameter("@paramAppMoAlertHour", SqlDbType.Int);
            objSQLParam[5].Value = sponsorData.appMoAlertHour;
            objSQLParam[6] = new SqlParameter("@paramAppMoAlertBadge", SqlDbType.Int);
            objSQLParam[6].Value = sponsorData.appMoAlertBadge;
            objSQLParam[7] = new SqlParameter("@paramAppMoAlertPopup", SqlDbType.Int);
            objSQLParam[7].Value = sponsorData.appMoAlertPopup;

            // The procedure is the same sp_App_Initial_Login used by the raw-body overload, so
            // both forms reach the same database logic.
            dtInitialLoginDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Initial_Login", objSQLParam).Tables[0];
            String strInitialLogin=string.Empty;
            String strInitialPromoCode = string.Empty;
            // Each key is added without a row number, so two result rows would make Add throw
            // ArgumentException for the repeated "initialLogin" key.
            foreach (DataRow drInitialLoginDetails in dtInitialLoginDetails.Rows)
            {
                // Only a non-empty login result unlocks the detail fields. Every other key depends
                // on this check, so a client can test "initialLogin" first.
                if (drInitialLoginDetails.Table.Columns.Contains("initialLogin") && drInitialLoginDetails["initialLogin"].ToString() != "")
                {
                    strInitialLogin = drInitialLoginDetails["initialLogin"].ToString();
                    initialLoginDetails.Add("initialLogin", strInitialLogin);
                    if (drInitialLoginDetails.Table.Columns.Contains("user_id") && drInitialLoginDetails["user_id"].ToString() != "")
                    {
                        // user_id goes through Convert.ToInt32 and is serialized as a JSON number.
                        // Text that is not numeric throws FormatException.
                        initialLoginDetails.Add("userId", Convert.ToInt32(drInitialLoginDetails["user_id"].ToString()));
                    }
                    else
                    {
                        initialLoginDetails.Add("userId", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("user_name") && drInitialLoginDetails["user_name"].ToString() != "")
                    {
                        initialLoginDetails.Add("userName", drInitialLoginDetails["user_name"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("userName", null);
                    }
                    // The stored password is not sent back.
                    initialLoginDetails.Add("password", null);
                    // Only a database NULL maps to null here. An empty-string sponsor is returned
                    // as "", while the setup overload turns it into null.
                    if (drInitialLoginDetails.Table.Columns.Contains("sponsor") && drInitialLoginDetails["sponsor"] != DBNull.Value)
                        strInitialPromoCode = drInitialLoginDetails["sponsor"].ToString();
                    else
                        strInitialPromoCode = null;

                    initialLoginDetails.Add("promoCode", strInitialPromoCode);

                    if (drInitialLoginDetails.Table.Columns.Contains("welcome_image") && drInitialLoginDetails["welcome_image"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("welcomeImage", drInitialLoginDetails["welcome_image"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("welcomeImage", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("welcome_image_chg_time") && drInitialLoginDetails["welcome_image_chg_time"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("welcomeImageChangeTime", drInitialLoginDetails["welcome_image_chg_time"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("welcomeImageChangeTime", null);
                    }

                    if (drInitialLoginDetails.Table.Columns.Contains("iname_line") && drInitialLoginDetails["iname_line"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iNameLine", drInitialLoginDetails["iname_line"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iNameLine", null);
                    }
                    // iAdminLink falls back in two steps: iadmin_link when present, else
                    // icompany_name, else the fixed text "Compliments Of". Example: a NULL admin
                    // link with company "Acme" gives iAdminLink "Acme", and iCompanyName is also
                    // "Acme".
                    if (drInitialLoginDetails.Table.Columns.Contains("iadmin_link") && drInitialLoginDetails["iadmin_link"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iAdminLink", drInitialLoginDetails["iadmin_link"].ToString());
                    }
                    else
                    {
                        if (drInitialLoginDetails.Table.Columns.Contains("icompany_name") && drInitialLoginDetails["icompany_name"] != DBNull.Value)
                        {
                            initialLoginDetails.Add("iAdminLink", drInitialLoginDetails["icompany_name"].ToString());
                        }
                        else
                        {
                            initialLoginDetails.Add("iAdminLink", "Compliments Of");
                        }
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("icompany_name") && drInitialLoginDetails["icompany_name"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iCompanyName", drInitialLoginDetails["icompany_name"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iCompanyName", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("iemail_address") && drInitialLoginDetails["iemail_address"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iEmailAddress", drInitialLoginDetails["iemail_address"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iEmailAddress", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("iphone_number") && drInitialLoginDetails["iphone_number"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iPhoneNumber", drInitialLoginDetails["iphone_number"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iPhoneNumber", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("itagline") && drInitialLoginDetails["itagline"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iTagLine", drInitialLoginDetails["itagline"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iTagLine", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("iwebsite") && drInitialLoginDetails["iwebsite"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iWebSite", drInitialLoginDetails["iwebsite"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iWebSite", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("spon_change_time") && drInitialLoginDetails["spon_change_time"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("sponChangeTime", drInitialLoginDetails["spon_change_time"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("sponChangeTime", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("ilogo_pic") && drInitialLoginDetails["ilogo_pic"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iLogoPic", drInitialLoginDetails["ilogo_pic"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iLogoPic", null);
                    }
                    if (drInitialLoginDetails.Table.Columns.Contains("ilogo_pic_chg_time") && drInitialLoginDetails["ilogo_pic_chg_time"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("iLogoPicChangeTime", drInitialLoginDetails["ilogo_pic_chg_time"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("iLogoPicChangeTime", null);
                    }
                    // sponsorStatus is read only if the procedure returns that column; otherwise
                    // the key is still present with a null value.
                    if (drInitialLoginDetails.Table.Columns.Contains("sponsorStatus") && drInitialLoginDetails["sponsorStatus"] != DBNull.Value)
                    {
                        initialLoginDetails.Add("sponsorStatus", drInitialLoginDetails["sponsorStatus"].ToString());
                    }
                    else
                    {
                        initialLoginDetails.Add("sponsorStatus", null);
                    }
                }
                else
                {
                    // The login result was empty or missing, so the response carries no user or
                    // sponsor fields at all.
                    initialLoginDetails.Add("initialLogin", null);
                }
            }
            // Serialized without a wrapper, unlike the raw-body overload, so the JSON is a plain
            // object whose keys are the camel-case names above.
            return WriteJson(initialLoginDetails);

        }

        /// <summary>
        /// Runs sp_Forgot_Password for a user name and mode taken from the first two body segments.
        /// It returns its fields only when the third segment's value is exactly "iPhoneApp" or
        /// "webUser". That third value is never sent to the database, and it only decides what is
        /// returned.
        /// </summary>
        public static Stream getApp_Forgot_Password(System.IO.Stream stream)
        {
            DataTable dtForgotPasswordDetails = new DataTable();
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramUsername, paramMode, paramPromoCode;

            workingString = strResults.Split('/');
            paramUsername = workingString[0].Split('=');
            paramMode = workingString[1].Split('=');
            paramPromoCode = workingString[2].Split('=');
            Dictionary<string, string> ForgotPassworddetails = new Dictionary<string, string>();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = paramUsername[1];
            objSQLParam[1] = new SqlParameter("@paramMode", SqlDbType.NVarChar);
            objSQLParam[1].Value = paramMode[1];

            dtForgotPasswordDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_Forgot_Password", objSQLParam).Tables[0];
            // The comparison is ordinal and case-sensitive, so "iphoneapp" falls to the else
            // branch. The procedure has already run by then.
            if (paramPromoCode[1] == "iPhoneApp" || paramPromoCode[1] == "webUser")
			{
				// Keys carry no row number, so a second result row would make Add throw
				// ArgumentException. An empty table returns an empty dictionary for an allowed
				// caller.
				foreach (DataRow drForgotPasswordDetails in dtForgotPasswordDetails.Rows)
				{
					if (drForgotPasswordDetails["user_name"].ToString() != "")
					{
						ForgotPassworddetails.Add("user_name", drForgotPasswordDetails["user_name"].ToString());
					}
					else
					{
						ForgotPassworddetails.Add("user_name", "No Information");
					}
					if (drForgotPasswordDetails["forgotPassword"].ToString() != "")
					{
						ForgotPassworddetails.Add("forgotPassword", drForgotPasswordDetails["forgotPassword"].ToString());
					}
					else
					{
						ForgotPassworddetails.Add("forgotPassword", "No Information");
					}
				}

			}
			else
			{
				// For any other caller the answer holds only forgotPassword set to "No
				// Information", and user_name is left out.
				ForgotPassworddetails.Add("forgotPassword", "No Information");
			}
            return WriteJson(new DataWrapper<Dictionary<string, string>>(ForgotPassworddetails));
        }

        /// <summary>
        /// Runs the same procedure from a typed request and returns only the forgotPassword column
        /// of the first row. There is no caller check and no "No Information" fallback. The
        /// dictionary is serialized without DataWrapper.
        /// </summary>
        public static Stream getApp_Forgot_Password(ForgotPasswordRequest forgotPasswordRequest)
        {
            DataTable dtForgotPasswordDetails = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = forgotPasswordRequest.UserName;
            objSQLParam[1] = new SqlParameter("@paramMode", SqlDbType.NVarChar);
            objSQLParam[1].Value = forgotPasswordRequest.Mode;

            dtForgotPasswordDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_Forgot_Password", objSQLParam).Tables[0];
                       
            Dictionary<string, string> Forgotpassworddetails = new Dictionary<string, string>();
            // With no rows the dictionary stays empty and the client receives "{}". A NULL
            // forgotPassword is returned as an empty string.
            if (dtForgotPasswordDetails.Rows.Count > 0)
           {
               DataRow drForgotPasswordDetails = dtForgotPasswordDetails.Rows[0];
               Forgotpassworddetails.Add("forgotPassword", drForgotPasswordDetails["forgotPassword"].ToString());
          }
            return WriteJson(Forgotpassworddetails);
        }

        

        /// <summary>
        /// Handles the first app setup from a raw body with the same nine positional segments as
        /// the raw login. It returns the account and sponsor details as strings wrapped in
        /// DataWrapper, using "No Information" for empty values.
        /// </summary>
        public static Stream getApp_Initial_Setup(System.IO.Stream stream)
        {
            DataTable dtInitialSetup = new DataTable();
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramKLName, paramAppUserName, paramAppPassword, paramAppPromoCode, paramAppMoAlertWeek, paramAppMoAlertDay, paramAppMoAlertHour, paramAppMoAlertBadge, paramAppMoAlertPopup;

            workingString = strResults.Split('/');
            paramAppUserName = workingString[0].Split('=');
            paramAppPassword = workingString[1].Split('=');
            paramAppPromoCode = workingString[2].Split('=');
            paramAppMoAlertWeek = workingString[3].Split('=');
            paramAppMoAlertDay = workingString[4].Split('=');
            paramAppMoAlertHour = workingString[5].Split('=');
            paramAppMoAlertBadge = workingString[6].Split('=');
            paramAppMoAlertPopup = workingString[7].Split('=');
            paramKLName = workingString[8].Split('=');
            Dictionary<string, string> Initialsetup = new Dictionary<string, string>();
            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = paramAppUserName[1];
            objSQLParam[1] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[1].Value = paramAppPassword[1];
            objSQLParam[2] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            // An empty promo segment is sent as a database NULL, matching the login handling.
            if (!string.IsNullOrEmpty(paramAppPromoCode[1]))
                objSQLParam[2].Value = paramAppPromoCode[1];
            else
                objSQLParam[2].Value = DBNull.Value;
            objSQLParam[3] = new SqlParameter("@paramAppMoAlertWeek", SqlDbType.Int);
            objSQLParam[3].Value = paramAppMoAlertWeek[1];
            objSQLParam[4] = new SqlParameter("@paramAppMoAlertDay", SqlDbType.Int);
            objSQLParam[4].Value = paramAppMoAlertDay[1];
            objSQLParam[5] = new SqlParameter("@paramAppMoAlertHour", SqlDbType.Int);
            objSQLParam[5].Value = paramAppMoAlertHour[1];
            objSQLParam[6] = new SqlParameter("@paramAppMoAlertBadge", SqlDbType.Int);
            objSQLParam[6].Value = paramAppMoAlertBadge[1];
            objSQLParam[7] = new SqlParameter("@paramAppMoAlertPopup", SqlDbType.Int);
            objSQLParam[7].Value = paramAppMoAlertPopup[1];
            // The alert settings again rely on SqlClient converting strings to int when
            // sp_App_Initial_Setup runs.
            dtInitialSetup = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Initial_Setup", objSQLParam).Tables[0];
            // As with login, each key appears once, so a second result row would throw
            // ArgumentException from Add on the repeated "initialsetup" key.
            foreach (DataRow drInitialsetup in dtInitialSetup.Rows)
            {
                // "initialsetup" and "InitialSetup" resolve to the same column because DataTable
                // lookup ignores case when there is no exact match.
                if (drInitialsetup["initialsetup"].ToString() != "")
                {
                    Initialsetup.Add("initialsetup", drInitialsetup["InitialSetup"].ToString());
                }
                else
                {
                    Initialsetup.Add("initialsetup", "No Information");
                }
                if (drInitialsetup["user_id"].ToString() != "")
				{
                    Initialsetup.Add("user_id", drInitialsetup["user_id"].ToString());
				}
				else
				{
                    Initialsetup.Add("user_id", "No Information");
				}
                if (drInitialsetup["sponsor"].ToString() != "")
				{
                    Initialsetup.Add("sponsor", drInitialsetup["sponsor"].ToString());
				}
				else
				{
                    Initialsetup.Add("sponsor", "No Information");
				}
                if (drInitialsetup["welcome_image"].ToString() != "")
				{
                    Initialsetup.Add("welcome_image", drInitialsetup["welcome_image"].ToString());
				}
				else
				{
                    Initialsetup.Add("welcome_image", "No Information");
				}
                if (drInitialsetup["welcome_image_chg_time"].ToString() != "")
				{
                    Initialsetup.Add("welcome_image_chg_time", drInitialsetup["welcome_image_chg_time"].ToString());
				}
				else
				{
                    Initialsetup.Add("welcome_image_chg_time", "No Information");
				}
                if (drInitialsetup["iname_line"].ToString() != "")
				{
                    Initialsetup.Add("iname_line", drInitialsetup["iname_line"].ToString());
				}
				else
				{
                    Initialsetup.Add("iname_line", "No Information");
				}
                if (drInitialsetup["icompany_name"].ToString() != "")
				{
                    Initialsetup.Add("icompany_name", drInitialsetup["icompany_name"].ToString());
				}
				else
				{
                    Initialsetup.Add("icompany_name", "No Information");
				}
                if (drInitialsetup["iemail_address"].ToString() != "")
				{
                    Initialsetup.Add("iemail_address", drInitialsetup["iemail_address"].ToString());
				}
				else
				{
                    Initialsetup.Add("iemail_address", "No Information");
				}
                if (drInitialsetup["iphone_number"].ToString() != "")
				{
                    Initialsetup.Add("iphone_number", drInitialsetup["iphone_number"].ToString());
				}
				else
				{
                    Initialsetup.Add("iphone_number", "No Information");
				}
                if (drInitialsetup["itagline"].ToString() != "")
				{
                    Initialsetup.Add("itagline", drInitialsetup["itagline"].ToString());
				}
				else
				{
                    Initialsetup.Add("itagline", "No Information");
				}
                if (drInitialsetup["ilogo_pic"].ToString() != "")
				{
                    Initialsetup.Add("ilogo_pic", drInitialsetup["ilogo_pic"].ToString());
				}
				else
				{
                    Initialsetup.Add("ilogo_pic", "No Information");
				}
                if (drInitialsetup["iwebsite"].ToString() != "")
				{
                    Initialsetup.Add("iwebsite", drInitialsetup["iwebsite"].ToString());
				}
				else
				{
                    Initialsetup.Add("iwebsite", "No Information");
				}
                if (drInitialsetup["spon_change_time"].ToString() != "")
				{
                    Initialsetup.Add("spon_change_time", drInitialsetup["spon_change_time"].ToString());
				}
				else
				{
                    Initialsetup.Add("spon_change_time", "No Information");
				}

            }
            // None of the columns is checked with Contains, so any column missing from the result
            // throws ArgumentException before serialization.
            return  WriteJson(new DataWrapper<Dictionary<string, string>>(Initialsetup));
         }

        /// <summary>
        /// Performs the first setup from a SponsorData object and returns an untyped dictionary
        /// with JSON nulls for absent values. It mirrors the typed login overload, but without
        /// iAdminLink or sponsorStatus. When the setup result is empty, only "initialSetup": null
        /// is returned.
        /// </summary>
        public static Stream getApp_Initial_Setup(SponsorData sponsorData)
        {
            DataTable dtInitialSetup = new DataTable();
            Dictionary<string, object> initialSetup = new Dictionary<string, object>();
            SqlParameter[] objSQLParam = new SqlParameter[8];
            objSQLParam[0] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[0].Value = sponsorData.userName;
            objSQLParam[1] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[1].Value = sponsorData.password;
            objSQLParam[2] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            // An empty or null promo code becomes a database NULL, as in every other sponsor call
            // here.
            if (!string.IsNullOrEmpty(sponsorData.promoCode))
                objSQLParam[2].Value = sponsorData.promoCode;
            else
                objSQLParam[2].Value = DBNull.Value;
            objSQLParam[3] = new SqlParameter("@paramAppMoAlertWeek", SqlDbType.Int);
            objSQLParam[3].Value = sponsorData.appMoAlertWeek;
            objSQLParam[4] = new SqlParameter("@paramAppMoAlertDay", SqlDbType.Int);
            objSQLParam[4].Value = sponsorData.appMoAlertDay;
            objSQLParam[5] = new SqlParameter("@paramAppMoAlertHour", SqlDbType.Int);
            objSQLParam[5].Value = sponsorData.appMoAlertHour;
            objSQLParam[6] = new SqlParameter("@paramAppMoAlertBadge", SqlDbType.Int);
            objSQLParam[6].Value = sponsorData.appMoAlertBadge;
            objSQLParam[7] = new SqlParameter("@paramAppMoAlertPopup", SqlDbType.Int);
            objSQLParam[7].Value = sponsorData.appMoAlertPopup;
            dtInitialSetup = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Initial_Setup", objSQLParam).Tables[0];
            String strInitialSetup = string.Empty;
            foreach (DataRow drInitialsetup in dtInitialSetup.Rows)
            {
                // Every detail key depends on a non-empty setup result. A second row would throw
                // ArgumentException from the repeated "initialSetup" key.
                if (drInitialsetup.Table.Columns.Contains("initialsetup") && drInitialsetup["initialsetup"].ToString() != "")
                {
                    strInitialSetup = drInitialsetup["initialsetup"].ToString();
                    initialSetup.Add("initialSetup", strInitialSetup);
                    if (drInitialsetup.Table.Columns.Contains("user_id") && drInitialsetup["user_id"].ToString() != "")
                    {
                        // user_id is converted to an integer, so it appears as a JSON number.
                        // Non-numeric text throws FormatException.
                        initialSetup.Add("userId", Convert.ToInt32(drInitialsetup["user_id"].ToString()));
                    }
                    else
                    {
                        initialSetup.Add("userId", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("user_name") && drInitialsetup["user_name"].ToString() != "")
                    {
                        initialSetup.Add("userName", drInitialsetup["user_name"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("userName", null);
                    }
                    // The stored password is not sent back.
                    initialSetup.Add("password", null);
                    // Unlike the typed login, which tests only for NULL, these checks compare the
                    // printed value with "". Both NULL and empty-string columns therefore end up
                    // as null.
                    if (drInitialsetup.Table.Columns.Contains("sponsor") && drInitialsetup["sponsor"].ToString() != "")
                    {
                        initialSetup.Add("promoCode", drInitialsetup["sponsor"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("promoCode", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("welcome_image") && drInitialsetup["welcome_image"].ToString() != "")
                    {
                        initialSetup.Add("welcomeImage", drInitialsetup["welcome_image"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("welcomeImage", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("welcome_image_chg_time") && drInitialsetup["welcome_image_chg_time"].ToString() != "")
                    {
                        initialSetup.Add("welcomeImageChangeTime", drInitialsetup["welcome_image_chg_time"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("welcomeImageChangeTime", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("iname_line") && drInitialsetup["iname_line"].ToString() != "")
                    {
                        initialSetup.Add("iNameLine", drInitialsetup["iname_line"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iNameLine", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("icompany_name") && drInitialsetup["icompany_name"].ToString() != "")
                    {
                        initialSetup.Add("iCompanyName", drInitialsetup["icompany_name"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iCompanyName", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("iemail_address") && drInitialsetup["iemail_address"].ToString() != "")
                    {
                        initialSetup.Add("iEmailAddress", drInitialsetup["iemail_address"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iEmailAddress", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("iphone_number") && drInitialsetup["iphone_number"].ToString() != "")
                    {
                        initialSetup.Add("iPhoneNumber", drInitialsetup["iphone_number"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iPhoneNumber", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("itagline") && drInitialsetup["itagline"].ToString() != "")
                    {
                        initialSetup.Add("iTagLine", drInitialsetup["itagline"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iTagLine", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("iwebsite") && drInitialsetup["iwebsite"].ToString() != "")
                    {
                        initialSetup.Add("iWebSite", drInitialsetup["iwebsite"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iWebSite", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("spon_change_time") && drInitialsetup["spon_change_time"].ToString() != "")
                    {
                        initialSetup.Add("sponChangeTime", drInitialsetup["spon_change_time"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("sponChangeTime", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("ilogo_pic") && drInitialsetup["ilogo_pic"].ToString() != "")
                    {
                        initialSetup.Add("iLogoPic", drInitialsetup["ilogo_pic"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iLogoPic", null);
                    }
                    if (drInitialsetup.Table.Columns.Contains("ilogo_pic_chg_time") && drInitialsetup["ilogo_pic_chg_time"].ToString() != "")
                    {
                        initialSetup.Add("iLogoPicChangeTime", drInitialsetup["ilogo_pic_chg_time"].ToString());
                    }
                    else
                    {
                        initialSetup.Add("iLogoPicChangeTime", null);
                    }

                }
                else
                {
                    // Without a setup result the response has a single null field and no account
                    // details.
                    initialSetup.Add("initialSetup", null);
                }
            }
            // Serialized directly, without DataWrapper, so the JSON object uses the camel-case
            // keys built above.
            return WriteJson(initialSetup);
        }

        /// <summary>
        /// Re-checks a returning app user from a raw body of seven positional segments: user id,
        /// user name, password, promo code and three change times. It returns a User object built
        /// from the last result row, or JSON null when there are no rows.
        /// </summary>
        public static Stream getApp_Reopen(System.IO.Stream stream)
        {
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramUserId, paramUserName, paramUserPassword, paramPromocode, paramWelimgchgtime, paramSponimgchgtime, paramILogoPicChg;
            workingString = strResults.Split('/');
            paramUserId = workingString[0].Split('=');
            paramUserName = workingString[1].Split('=');
            paramUserPassword = workingString[2].Split('=');
            paramPromocode = workingString[3].Split('=');
            paramWelimgchgtime = workingString[4].Split('=');
            paramSponimgchgtime = workingString[5].Split('=');
            paramILogoPicChg = workingString[6].Split('=');
            Dictionary<string, string> AppReopenDetails = new Dictionary<string, string>();
            DataTable dtAppReopenDetails = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[7];
            // The user id goes as NVarChar here, not Int, so the procedure receives the text
            // exactly as it was sent.
            objSQLParam[0] = new SqlParameter("@paramUserId", SqlDbType.NVarChar);
            objSQLParam[0].Value = paramUserId[1];
            objSQLParam[1] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[1].Value = paramUserName[1];
            objSQLParam[2] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[2].Value = paramUserPassword[1];
            objSQLParam[3] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            objSQLParam[3].Value = paramPromocode[1];
            objSQLParam[4] = new SqlParameter("@paramWelcomeImageChgTime", SqlDbType.NVarChar);
            // An empty change-time segment becomes a database NULL. The same rule applies to the
            // sponsor and logo change times below.
            if (!string.IsNullOrEmpty(paramWelimgchgtime[1]))
                objSQLParam[4].Value = paramWelimgchgtime[1];
            else
                objSQLParam[4].Value = DBNull.Value;
            objSQLParam[5] = new SqlParameter("@paramSponsorChangeTime", SqlDbType.NVarChar);
            if (!string.IsNullOrEmpty(paramSponimgchgtime[1]))
                objSQLParam[5].Value = paramSponimgchgtime[1];
            else
                objSQLParam[5].Value = DBNull.Value;
            objSQLParam[6] = new SqlParameter("@paramIlogoPicChgTime", SqlDbType.NVarChar);
            if (!string.IsNullOrEmpty(paramILogoPicChg[1]))
                objSQLParam[6].Value = paramILogoPicChg[1];
            else
                objSQLParam[6].Value = DBNull.Value;
            dtAppReopenDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Reopen", objSQLParam).Tables[0];
            // user stays null when there are no rows, and WriteJson then produces the JSON literal
            // null.
            User user = null;

            if (dtAppReopenDetails.Rows.Count > 0)
            {
                foreach (DataRow drAppReopenDetails in dtAppReopenDetails.Rows)
                {
                    // Each row replaces the previous User, so only the last row is returned. The
                    // user_id text must be numeric or Convert.ToInt32 throws FormatException, and
                    // every named column must exist or the indexer throws ArgumentException.
                    user = new User(Convert.ToInt32(drAppReopenDetails["user_id"].ToString()),drAppReopenDetails["user_name"].ToString(),null,
                                drAppReopenDetails["sponsor"].ToString(), drAppReopenDetails["welcome_image"].ToString(), drAppReopenDetails["welcome_image_chg_time"].ToString(),
                                drAppReopenDetails["iname_line"].ToString(), drAppReopenDetails["icompany_name"].ToString(), drAppReopenDetails["iemail_address"].ToString(),
                                drAppReopenDetails["iphone_number"].ToString(), drAppReopenDetails["itagline"].ToString(), drAppReopenDetails["ilogo_pic"].ToString(),
                                drAppReopenDetails["iwebsite"].ToString(), drAppReopenDetails["spon_change_time"].ToString(), drAppReopenDetails["AppLogin"].ToString(), 
                                drAppReopenDetails["DbStatus"].ToString(),drAppReopenDetails["Status"].ToString());

                }

            }
            return WriteJson(user);
        }

        /// <summary>
        /// Re-checks a returning user from a typed request. It returns a dictionary of account,
        /// sponsor and image fields with JSON nulls for absent values, plus action fields
        /// (sponsorDataAction, promoCodeAction, appLogin) that the client can act on. No rows give
        /// an empty object.
        /// </summary>
        public static Stream getApp_Reopen(AppReopenRequest request)
        {
            Dictionary<string, object> appReopenDetails = new Dictionary<string, object>();
            DataTable dtAppReopenDetails = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[7];
            objSQLParam[0] = new SqlParameter("@paramUserId", SqlDbType.NVarChar);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@paramUserName", SqlDbType.NVarChar);
            objSQLParam[1].Value = request.UserName;
            objSQLParam[2] = new SqlParameter("@paramPassword", SqlDbType.NVarChar);
            objSQLParam[2].Value = request.Password;
            objSQLParam[3] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            objSQLParam[3].Value = request.promoCode;
            objSQLParam[4] = new SqlParameter("@paramWelcomeImageChgTime", SqlDbType.NVarChar);
            if (!string.IsNullOrEmpty(request.WelcomeImageChangeTime))
                objSQLParam[4].Value = request.WelcomeImageChangeTime;
            else
                objSQLParam[4].Value = DBNull.Value;
            objSQLParam[5] = new SqlParameter("@paramSponsorChangeTime", SqlDbType.NVarChar);
            // An absent sponsor change time is sent as an empty string, while the welcome image
            // and logo change times go as database NULL. The procedure therefore receives
            // different values for the three.
            if (!string.IsNullOrEmpty(request.SponChangeTime))
                objSQLParam[5].Value = request.SponChangeTime;
            else
                objSQLParam[5].Value = string.Empty;
            objSQLParam[6] = new SqlParameter("@paramIlogoPicChgTime", SqlDbType.NVarChar);
            if (!string.IsNullOrEmpty(request.ILogoPicChangeTime))
                objSQLParam[6].Value = request.ILogoPicChangeTime;
            else
                objSQLParam[6].Value = DBNull.Value;
            dtAppReopenDetails = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Reopen", objSQLParam).Tables[0];
            if (dtAppReopenDetails.Rows.Count > 0)
            {
                // Keys have no row suffix, so a second row would throw ArgumentException from Add
                // on "userId".
                foreach (DataRow drAppReopenDetails in dtAppReopenDetails.Rows)
                {
                    // userId stays a string here, unlike the login and setup overloads, which
                    // convert it to a number.
                    if (drAppReopenDetails["user_id"].ToString() != "")
                    {
                        appReopenDetails.Add("userId", drAppReopenDetails["user_id"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("userId", null);
                    }
                    if (drAppReopenDetails["user_name"].ToString() != "")
                    {
                        appReopenDetails.Add("userName", drAppReopenDetails["user_name"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("userName", null);
                    }
                    // The stored password is not sent back.
                    appReopenDetails.Add("password", null);
                    // These columns are tested only for NULL, with no Contains check. sponsor,
                    // sponsorDataAction, spon_change_time, sponsorImage, the logo, welcome and
                    // action columns must all be in the result, or the indexer throws
                    // ArgumentException.
                    if (drAppReopenDetails["sponsor"] != DBNull.Value)
                    {
                        appReopenDetails.Add("promoCode", drAppReopenDetails["sponsor"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("promoCode", null);
                    }
                    if (drAppReopenDetails["sponsorDataAction"] != DBNull.Value)
                    {
                        appReopenDetails.Add("sponsorDataAction", drAppReopenDetails["sponsorDataAction"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("sponsorDataAction", null);
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("iname_line") && drAppReopenDetails["iname_line"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iNameLine", drAppReopenDetails["iname_line"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iNameLine", null);
                    }
                    // Uses the same fallback chain as the typed login: admin link, then company
                    // name, then "Compliments Of".
                    if (drAppReopenDetails.Table.Columns.Contains("iadmin_link") && drAppReopenDetails["iadmin_link"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iAdminLink", drAppReopenDetails["iadmin_link"].ToString());
                    }
                    else
                    {
                        if (drAppReopenDetails.Table.Columns.Contains("icompany_name") && drAppReopenDetails["icompany_name"] != DBNull.Value)
                        {
                            appReopenDetails.Add("iAdminLink", drAppReopenDetails["icompany_name"].ToString());
                        }
                        else 
                        { 
                            appReopenDetails.Add("iAdminLink", "Compliments Of");
                        }
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("icompany_name") && drAppReopenDetails["icompany_name"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iCompanyName", drAppReopenDetails["icompany_name"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iCompanyName", null);
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("iemail_address") && drAppReopenDetails["iemail_address"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iEmailAddress", drAppReopenDetails["iemail_address"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iEmailAddress", null);
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("iphone_number") && drAppReopenDetails["iphone_number"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iPhoneNumber", drAppReopenDetails["iphone_number"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iPhoneNumber", null);
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("itagline") && drAppReopenDetails["itagline"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iTagLine", drAppReopenDetails["itagline"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iTagLine", null);
                    }
                    if (drAppReopenDetails.Table.Columns.Contains("iwebsite") && drAppReopenDetails["iwebsite"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iWebSite", drAppReopenDetails["iwebsite"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iWebSite", null);
                    }
                    if (drAppReopenDetails["spon_change_time"] != DBNull.Value)
                    {
                        appReopenDetails.Add("sponChangeTime", drAppReopenDetails["spon_change_time"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("sponChangeTime", null);
                    }
                    if (drAppReopenDetails["sponsorImage"] != DBNull.Value)
                    {
                        appReopenDetails.Add("sponsorImage", drAppReopenDetails["sponsorImage"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("sponsorImage", null);
                    }

                    if (drAppReopenDetails["ilogo_pic"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iLogoPic", drAppReopenDetails["ilogo_pic"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iLogoPic", null);
                    }

                    if (drAppReopenDetails["ilogo_pic_chg_time"] != DBNull.Value)
                    {
                        appReopenDetails.Add("iLogoPicChangeTime", drAppReopenDetails["ilogo_pic_chg_time"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("iLogoPicChangeTime", null);
                    }

                    // Two distinct columns feed two keys. welcome_image gives welcomeImageUrl, and
                    // WelcomeImage gives welcomeImage.
                    if (drAppReopenDetails["welcome_image"] != DBNull.Value)
                    {
                        appReopenDetails.Add("welcomeImageUrl", drAppReopenDetails["welcome_image"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("welcomeImageUrl", null);
                    }
                    if (drAppReopenDetails["WelcomeImage"] != DBNull.Value)
                    {
                        appReopenDetails.Add("welcomeImage", drAppReopenDetails["WelcomeImage"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("welcomeImage", null);
                    }
                    if (drAppReopenDetails["welcome_image_chg_time"] != DBNull.Value)
                    {
                        appReopenDetails.Add("welcomeImageChangeTime", drAppReopenDetails["welcome_image_chg_time"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("welcomeImageChangeTime", null);
                    }

                    if (drAppReopenDetails["PromocodeAction"] != DBNull.Value)
                    {
                        appReopenDetails.Add("promoCodeAction", drAppReopenDetails["PromocodeAction"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("promoCodeAction", null);
                    }

                    if (drAppReopenDetails["AppLogin"] != DBNull.Value)
                    {
                        appReopenDetails.Add("appLogin", drAppReopenDetails["AppLogin"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("appLogin", null);
                    }
                    if (drAppReopenDetails["sponsorStatus"] != DBNull.Value)
                    {
                        appReopenDetails.Add("sponsorStatus", drAppReopenDetails["sponsorStatus"].ToString());
                    }
                    else
                    {
                        appReopenDetails.Add("sponsorStatus", null);
                    }
                }

            }
            // Serialized without a wrapper, so the client gets a plain JSON object, or "{}" when
            // the procedure returned no rows.
            return WriteJson(appReopenDetails);
        }

        /// <summary>
        /// Sends the whole posted text as the promo code to sp_App_Check_Promocode and returns
        /// promocode and PromocodeCheck wrapped in DataWrapper. Unlike the other raw-body calls,
        /// the text is not split into segments.
        /// </summary>
        public static Stream getApp_Check_Promocode(String postdata)
        {
            DataTable dtCheckPromocode = new DataTable();
            Dictionary<string, string> CheckPromocode = new Dictionary<string, string>();
            SqlParameter[] objSQLParam = new SqlParameter[1];
            objSQLParam[0] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            objSQLParam[0].Value = postdata;

            dtCheckPromocode = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Check_Promocode", objSQLParam).Tables[0];

            if (dtCheckPromocode.Rows.Count > 0)
            {
                foreach (DataRow drCheckPromocode in dtCheckPromocode.Rows)
                {
                    // A NULL column prints as "" and is returned as a JSON null. The keys have no
                    // row number, so a second row would make Add throw ArgumentException.
                    if (drCheckPromocode["promocode"] != null && drCheckPromocode["promocode"].ToString() != "")
                    {
                        CheckPromocode.Add("promocode", drCheckPromocode["promocode"].ToString());
                    }
                    else
                    {
                        CheckPromocode.Add("promocode", null);
                    }
                    if (drCheckPromocode["PromocodeCheck"] != null && drCheckPromocode["PromocodeCheck"].ToString() != "")
                    {
                        CheckPromocode.Add("PromocodeCheck", drCheckPromocode["PromocodeCheck"].ToString());
                    }
                    else
                    {
                        CheckPromocode.Add("PromocodeCheck", null);
                    }
                }
            }
            // No rows give an empty dictionary inside DataWrapper, so the client cannot tell an
            // unknown code from an empty reply except by the missing keys.
            return WriteJson(new DataWrapper<Dictionary<string, string>>(CheckPromocode));
        }

        /// <summary>
        /// Does the same check from a typed request. It adds Contains tests, so a procedure that
        /// omits either column yields null instead of an exception.
        /// </summary>
        public static Stream getApp_Check_Promocode(CheckPromocodeRequest request)
        {
            DataTable dtCheckPromocode = new DataTable();
            Dictionary<string, string> CheckPromocode = new Dictionary<string, string>();
            SqlParameter[] objSQLParam = new SqlParameter[1];
            objSQLParam[0] = new SqlParameter("@paramPromoCode", SqlDbType.NVarChar);
            objSQLParam[0].Value = request.PromoCode;

            dtCheckPromocode = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_Check_Promocode", objSQLParam).Tables[0];

            if (dtCheckPromocode.Rows.Count > 0)
            {
                foreach (DataRow drCheckPromocode in dtCheckPromocode.Rows)
                {
                    // All three conditions must hold. A column that is missing, NULL or empty
                    // gives null for that key.
                    if (drCheckPromocode.Table.Columns.Contains("promocode") && drCheckPromocode["promocode"] != null && drCheckPromocode["promocode"].ToString() != "")
                    {
                        CheckPromocode.Add("promocode", drCheckPromocode["promocode"].ToString());
                    }
                    else
                    {
                        CheckPromocode.Add("promocode", null);
                    }
                    if (drCheckPromocode.Table.Columns.Contains("PromocodeCheck") && drCheckPromocode["PromocodeCheck"] != null && drCheckPromocode["PromocodeCheck"].ToString() != "")
                    {
                        CheckPromocode.Add("PromocodeCheck", drCheckPromocode["PromocodeCheck"].ToString());
                    }
                    else
                    {
                        CheckPromocode.Add("PromocodeCheck", null);
                    }
                }
            }

            return WriteJson(new DataWrapper<Dictionary<string, string>>(CheckPromocode));
        }
        
        /// <summary>
        /// Lists every country/state row from sp_App_PES_GetCountryStates as one flat dictionary
        /// with five numbered keys per row, wrapped in DataWrapper. Empty or NULL columns become
        /// JSON nulls rather than "No Information".
        /// </summary>
        public static Stream getApp_PES_GetCountryStates()
        {
            Dictionary<string, string> CountryState = new Dictionary<string, string>();
            DataTable dtCountryState = new DataTable();
            dtCountryState = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetCountryStates").Tables[0];
            if (dtCountryState.Rows.Count > 0)
            {
                // Here the counter is raised after each row, so numbering starts at 1 (country1,
                // stateOrProvinceName1, …). Most other lookups in this class start at 2.
                int i = 1;
                foreach (DataRow dtCountryStaterow in dtCountryState.Rows)
                {
                    if (dtCountryStaterow["country"] != null && dtCountryStaterow["country"].ToString() != "")
                    {
                        CountryState.Add("country" + i, dtCountryStaterow["country"].ToString());
                    }
                    else
                    {
                        CountryState.Add("country" + i, null);
                    }
                    if (dtCountryStaterow["state_or_province_name"] != null && dtCountryStaterow["state_or_province_name"].ToString() != "")
                    {
                        CountryState.Add("stateOrProvinceName" + i, dtCountryStaterow["state_or_province_name"].ToString());
                    }
                    else
                    {
                        CountryState.Add("stateOrProvinceName" + i, null);
                    }
                    if (dtCountryStaterow["state_province_code"] != null && dtCountryStaterow["state_province_code"].ToString() != "")
                    {
                        CountryState.Add("stateProvinceCode" + i, dtCountryStaterow["state_province_code"].ToString());
                    }
                    else
                    {
                        CountryState.Add("stateProvinceCode" + i, null);
                    }
                    if (dtCountryStaterow["country_state_code"] != null && dtCountryStaterow["country_state_code"].ToString() != "")
                    {
                        CountryState.Add("countryStateCode" + i, dtCountryStaterow["country_state_code"].ToString());
                    }
                    else
                    {
                        CountryState.Add("countryStateCode" + i, null);
                    }
                    if (dtCountryStaterow["country_name"] != null && dtCountryStaterow["country_name"].ToString() != "")
                    {
                        CountryState.Add("countryName" + i, dtCountryStaterow["country_name"].ToString());
                    }
                    else
                    {
                        CountryState.Add("countryName" + i, null);
                    }
                    i++;
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(CountryState));
        }
        /// <summary>
        /// Lists every dwelling code and type from sp_App_PES_GetDwellingTypes as numbered pairs
        /// starting at 1 (dwelling_code1, dwelling_type1, …). Empty values are returned as null.
        /// </summary>
        public static Stream getApp_PES_GetDwellingTypes()
        {
            Dictionary<string, string> DwellingTypes = new Dictionary<string, string>();
            DataTable dtDwellingTypes = new DataTable();
            dtDwellingTypes = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetDwellingTypes").Tables[0];
            if (dtDwellingTypes.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtDwellingTypesrow in dtDwellingTypes.Rows)
                {
                    if (dtDwellingTypesrow["dwelling_code"] != null && dtDwellingTypesrow["dwelling_code"].ToString() != "")
                    {
                        DwellingTypes.Add("dwelling_code" + i, dtDwellingTypesrow["dwelling_code"].ToString());
                    }
                    else
                    {
                        DwellingTypes.Add("dwelling_code" + i, null);
                    }
                    if (dtDwellingTypesrow["dwelling_type"] != null && dtDwellingTypesrow["dwelling_type"].ToString() != "")
                    {
                        DwellingTypes.Add("dwelling_type" + i, dtDwellingTypesrow["dwelling_type"].ToString());
                    }
                    else
                    {
                        DwellingTypes.Add("dwelling_type" + i, null);
                    }
                    i++;
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(DwellingTypes));
        }
        /// <summary>
        /// Looks up the features for one dwelling code taken from the first body segment. It
        /// returns eight numbered keys per row, starting at suffix 2, with null for empty values.
        /// Any further segments in the body are ignored.
        /// </summary>
        public static Stream getApp_PES_GetFeaturesByDwellingCode(System.IO.Stream stream)
        {
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramDwellingCode;
            workingString = strResults.Split('/');
            paramDwellingCode = workingString[0].Split('=');

            Dictionary<string, string> FeaturesByDwellingCode = new Dictionary<string, string>();
            DataTable dtFeaturesByDwellingCode = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[1];
            objSQLParam[0] = new SqlParameter("@dwellingCode", SqlDbType.Int);
            // The code is still text in an Int parameter, so a value such as "abc" fails only when
            // the procedure is executed.
            objSQLParam[0].Value = paramDwellingCode[1];
            dtFeaturesByDwellingCode = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetFeaturesByDwellingCode", objSQLParam).Tables[0];
            if (dtFeaturesByDwellingCode.Rows.Count > 0)
            {
                // Raised before use, so the first row's keys end in 2 (dwelling_code2, …), as in
                // the typed overload.
                int i = 1;
                foreach (DataRow dtFeaturesByDwellingCoderow in dtFeaturesByDwellingCode.Rows)
                {
                    i++;
                    if (dtFeaturesByDwellingCoderow["dwelling_code"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("dwelling_code" + i, dtFeaturesByDwellingCoderow["dwelling_code"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("dwelling_code" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["dwelling_type"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("dwelling_type" + i, dtFeaturesByDwellingCoderow["dwelling_type"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("dwelling_type" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["categoryID"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("categoryID" + i, dtFeaturesByDwellingCoderow["categoryID"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("categoryID" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["HomeCareLibrary_Category"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("HomeCareLibrary_Category" + i, dtFeaturesByDwellingCoderow["HomeCareLibrary_Category"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("HomeCareLibrary_Category" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_code"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_code" + i, dtFeaturesByDwellingCoderow["feature_code"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_code" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_name"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_name" + i, dtFeaturesByDwellingCoderow["feature_name"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_name" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_url"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_url" + i, dtFeaturesByDwellingCoderow["feature_url"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_url" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_description"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_description" + i, dtFeaturesByDwellingCoderow["feature_description"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_description" + i, null);
                    }
                }
            }
            return  WriteJson(new DataWrapper<Dictionary<string, string>>(FeaturesByDwellingCode));
        }

        /// <summary>
        /// Same lookup and key layout as the raw-body overload, with the dwelling code taken from
        /// the typed request. None of the eight columns is checked with Contains, so each must be
        /// in the result.
        /// </summary>
        public static Stream getApp_PES_GetFeaturesByDwellingCode(GetFeaturesByDwellingTypeRequest request)
        {
            Dictionary<string, string> FeaturesByDwellingCode = new Dictionary<string, string>();
            DataTable dtFeaturesByDwellingCode = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[1];
            objSQLParam[0] = new SqlParameter("@dwellingCode", SqlDbType.Int);
            objSQLParam[0].Value = request.DwellingCode;
            dtFeaturesByDwellingCode = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetFeaturesByDwellingCode", objSQLParam).Tables[0];

            if (dtFeaturesByDwellingCode.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtFeaturesByDwellingCoderow in dtFeaturesByDwellingCode.Rows)
                {
                    i++;
                    if (dtFeaturesByDwellingCoderow["dwelling_code"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("dwelling_code" + i, dtFeaturesByDwellingCoderow["dwelling_code"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("dwelling_code" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["dwelling_type"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("dwelling_type" + i, dtFeaturesByDwellingCoderow["dwelling_type"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("dwelling_type" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["categoryID"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("categoryID" + i, dtFeaturesByDwellingCoderow["categoryID"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("categoryID" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["HomeCareLibrary_Category"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("HomeCareLibrary_Category" + i, dtFeaturesByDwellingCoderow["HomeCareLibrary_Category"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("HomeCareLibrary_Category" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_code"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_code" + i, dtFeaturesByDwellingCoderow["feature_code"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_code" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_name"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_name" + i, dtFeaturesByDwellingCoderow["feature_name"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_name" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_url"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_url" + i, dtFeaturesByDwellingCoderow["feature_url"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_url" + i, null);
                    }
                    if (dtFeaturesByDwellingCoderow["feature_description"].ToString() != "")
                    {
                        FeaturesByDwellingCode.Add("feature_description" + i, dtFeaturesByDwellingCoderow["feature_description"].ToString());
                    }
                    else
                    {
                        FeaturesByDwellingCode.Add("feature_description" + i, null);
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(FeaturesByDwellingCode));
        }
 
        /// <summary>
        /// Returns knowledge-level rows for the user id and home number read from the first two
        /// body segments. Each row gives three numbered keys starting at suffix 2, and empty values
        /// read "No Information".
        /// </summary>
        public static Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(System.IO.Stream stream)
        {
            StreamReader srd = new StreamReader(stream);
            String strResults = srd.ReadToEnd();
            String[] workingString, paramUserId, paramHomeNumber;
            workingString = strResults.Split('/');
            paramUserId = workingString[0].Split('=');
            paramHomeNumber = workingString[1].Split('=');

            Dictionary<string, string> KnowledgeLevelByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtKnowledgeLevelByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            // Both values are text in Int parameters and are converted only when the stored
            // procedure runs.
            objSQLParam[0].Value = paramUserId[1];
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = paramHomeNumber[1];
            
            dtKnowledgeLevelByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetKnowledgeLevelByUserIdHomeNumber", objSQLParam).Tables[0];
            
            if (dtKnowledgeLevelByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtKnowledgeLevelByUserIdHomeNumberrow in dtKnowledgeLevelByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("user_id" + i, dtKnowledgeLevelByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("home_number" + i, dtKnowledgeLevelByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["ps_knowledge_level"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("ps_knowledge_level" + i, dtKnowledgeLevelByUserIdHomeNumberrow["ps_knowledge_level"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("ps_knowledge_level" + i, "No Information");
                    }
                }
            }
            return  WriteJson(new DataWrapper<Dictionary<string, string>>(KnowledgeLevelByUserIdHomeNumber));
        }

        /// <summary>
        /// Does the same knowledge-level lookup from a typed request. The result keys, suffix
        /// numbering and fallback text match the raw-body overload.
        /// </summary>
        public static Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> KnowledgeLevelByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtKnowledgeLevelByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;

            dtKnowledgeLevelByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetKnowledgeLevelByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtKnowledgeLevelByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtKnowledgeLevelByUserIdHomeNumberrow in dtKnowledgeLevelByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("user_id" + i, dtKnowledgeLevelByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("home_number" + i, dtKnowledgeLevelByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtKnowledgeLevelByUserIdHomeNumberrow["ps_knowledge_level"].ToString() != "")
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("ps_knowledge_level" + i, dtKnowledgeLevelByUserIdHomeNumberrow["ps_knowledge_level"].ToString());
                    }
                    else
                    {
                        KnowledgeLevelByUserIdHomeNumber.Add("ps_knowledge_level" + i, "No Information");
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(KnowledgeLevelByUserIdHomeNumber));
        }

        /// <summary>
        /// Returns location rows for a user's home: the stored country and state code, plus
        /// country, state name and combined code from the procedure. Each row gives seven numbered
        /// keys starting at 2, with "No Information" for empty values.
        /// </summary>
        public static Stream getApp_PES_GetLocationByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> GetLocationByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtGetLocationByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;

            dtGetLocationByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetLocationByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtGetLocationByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtGetLocationByUserIdHomeNumberrow in dtGetLocationByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtGetLocationByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("user_id" + i, dtGetLocationByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("home_number" + i, dtGetLocationByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["ps_country"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("ps_country" + i, dtGetLocationByUserIdHomeNumberrow["ps_country"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("ps_country" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["ps_state_province"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("ps_state_province" + i, dtGetLocationByUserIdHomeNumberrow["ps_state_province"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("ps_state_province" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["country"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("country" + i, dtGetLocationByUserIdHomeNumberrow["country"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("country" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["state_or_province_name"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("state_or_province_name" + i, dtGetLocationByUserIdHomeNumberrow["state_or_province_name"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("state_or_province_name" + i, "No Information");
                    }
                    if (dtGetLocationByUserIdHomeNumberrow["country_state_code"].ToString() != "")
                    {
                        GetLocationByUserIdHomeNumber.Add("country_state_code" + i, dtGetLocationByUserIdHomeNumberrow["country_state_code"].ToString());
                    }
                    else
                    {
                        GetLocationByUserIdHomeNumber.Add("country_state_code" + i, "No Information");
                    }

                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(GetLocationByUserIdHomeNumber));
        }

        /// <summary>
        /// Returns the stored priority for a user's home as numbered user_id, home_number and
        /// ps_priority keys, starting at suffix 2, with "No Information" for empty values.
        /// </summary>
        public static Stream getApp_PES_GetPriorityLevelByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> PriorityByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtPriorityByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;

            dtPriorityByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetPriorityLevelByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtPriorityByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtPriorityByUserIdHomeNumberrow in dtPriorityByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtPriorityByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        PriorityByUserIdHomeNumber.Add("user_id" + i, dtPriorityByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        PriorityByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtPriorityByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        PriorityByUserIdHomeNumber.Add("home_number" + i, dtPriorityByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        PriorityByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtPriorityByUserIdHomeNumberrow["ps_priority"].ToString() != "")
                    {
                        PriorityByUserIdHomeNumber.Add("ps_priority" + i, dtPriorityByUserIdHomeNumberrow["ps_priority"].ToString());
                    }
                    else
                    {
                        PriorityByUserIdHomeNumber.Add("ps_priority" + i, "No Information");
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(PriorityByUserIdHomeNumber));
        }
        /// <summary>
        /// Returns the saved monthly alert settings for a user's home: the web e-mail flag and the
        /// app week, day, hour, badge and popup values. There are eight numbered keys per row from
        /// suffix 2, and empty values read "No Information".
        /// </summary>
        public static Stream getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> MonthlyAlertSettingsByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtMonthlyAlertSettingsByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;
            dtMonthlyAlertSettingsByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetMonthlyAlertSettingsByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtMonthlyAlertSettingsByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtMonthlyAlertSettingsByUserIdHomeNumberrow in dtMonthlyAlertSettingsByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("user_id" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("home_number" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["web_mo_alert_email"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("web_mo_alert_email" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["web_mo_alert_email"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("web_mo_alert_email" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_week"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_week" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_week"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_week" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_day"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_day" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_day"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_day" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_hour"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_hour" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_hour"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_hour" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_badge"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_badge" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_badge"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_badge" + i, "No Information");
                    }
                    if (dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_popup"].ToString() != "")
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_popup" + i, dtMonthlyAlertSettingsByUserIdHomeNumberrow["app_mo_alert_popup"].ToString());
                    }
                    else
                    {
                        MonthlyAlertSettingsByUserIdHomeNumber.Add("app_mo_alert_popup" + i, "No Information");
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(MonthlyAlertSettingsByUserIdHomeNumber));
        }

        /// <summary>
        /// Returns the stored goal string for a user's home as numbered keys from suffix 2. A NULL
        /// or empty goal reads "No Information".
        /// </summary>
        public static Stream getApp_PES_GetGoalsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request)
        {
            Dictionary<string, string> GoalsByUserIdHomeNumber = new Dictionary<string, string>();
            DataTable dtGoalsByUserIdHomeNumber = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[2];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.Int);
            objSQLParam[0].Value = request.UserId;
            objSQLParam[1] = new SqlParameter("@homeNumber", SqlDbType.Int);
            objSQLParam[1].Value = request.HomeNumber;

            dtGoalsByUserIdHomeNumber = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetGoalsByUserIdHomeNumber", objSQLParam).Tables[0];

            if (dtGoalsByUserIdHomeNumber.Rows.Count > 0)
            {
                int i = 1;
                foreach (DataRow dtGoalsByUserIdHomeNumberrow in dtGoalsByUserIdHomeNumber.Rows)
                {
                    i++;
                    if (dtGoalsByUserIdHomeNumberrow["user_id"].ToString() != "")
                    {
                        GoalsByUserIdHomeNumber.Add("user_id" + i, dtGoalsByUserIdHomeNumberrow["user_id"].ToString());
                    }
                    else
                    {
                        GoalsByUserIdHomeNumber.Add("user_id" + i, "No Information");
                    }
                    if (dtGoalsByUserIdHomeNumberrow["home_number"].ToString() != "")
                    {
                        GoalsByUserIdHomeNumber.Add("home_number" + i, dtGoalsByUserIdHomeNumberrow["home_number"].ToString());
                    }
                    else
                    {
                        GoalsByUserIdHomeNumber.Add("home_number" + i, "No Information");
                    }
                    if (dtGoalsByUserIdHomeNumberrow["ps_goal_string"].ToString() != "")
                    {
                        GoalsByUserIdHomeNumber.Add("ps_goal_string" + i, dtGoalsByUserIdHomeNumberrow["ps_goal_string"].ToString());
                    }
                    else
                    {
                        GoalsByUserIdHomeNumber.Add("ps_goal_string" + i, "No Information");
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(GoalsByUserIdHomeNumber));
        }
        /// <summary>
        /// Lists the homes of one user, with five numbered keys per home starting at suffix 2. The
        /// client can find the home numbers that the other per-home lookups need here.
        /// </summary>
        public static Stream getApp_PES_GetUserHomes(GetUserHomeRequest request)
        {
            Dictionary<string, string> PesGetUserHomes = new Dictionary<string, string>();
            DataTable dtPesGetUserHomes = new DataTable();
            SqlParameter[] objSQLParam = new SqlParameter[1];
            objSQLParam[0] = new SqlParameter("@userId", SqlDbType.NVarChar);
            // The user id is converted to text and sent as NVarChar here, while the other per-home
            // lookups send it as Int.
            objSQLParam[0].Value = request.UserId.ToString();

            dtPesGetUserHomes = SqlHelper.ExecuteDataset(Convert.ToString(ConfigurationManager.ConnectionStrings["ConnectionString"]), CommandType.StoredProcedure, "sp_App_PES_GetUserHomes", objSQLParam).Tables[0];

            if (dtPesGetUserHomes.Rows.Count > 0)
            {
               // Raised before use, so the first home's keys end in 2 (user_id2, home_number2, …).
               int i = 1;
               foreach (DataRow drPesGetUserHomes in dtPesGetUserHomes.Rows)
                {
                    i++;
                    if (drPesGetUserHomes["user_id"].ToString() != "")
                    {
                        PesGetUserHomes.Add("user_id" + i, drPesGetUserHomes["user_id"].ToString());
                    }
                    else
                    {
                        PesGetUserHomes.Add("user_id" + i, "No Information");
                    }
                    if (drPesGetUserHomes["home_number"].ToString() != "")
                    {
                        PesGetUserHomes.Add("home_number" + i, drPesGetUserHomes["home_number"].ToString());
                    }
                    else
                    {
                        PesGetUserHomes.Add("home_number" + i, "No Information");
                    }
                    if (drPesGetUserHomes["home_name"].ToString() != "")
                    {
                        PesGetUserHomes.Add("home_name" + i, drPesGetUserHomes["home_name"].ToString());
                    }
                    else
                    {
                        PesGetUserHomes.Add("home_name" + i, "No Information");
                    }
                    if (drPesGetUserHomes["dwelling_type"].ToString() != "")
                    {
                        PesGetUserHomes.Add("dwelling_type" + i, drPesGetUserHomes["dwelling_type"].ToString());
                    }
                    else
                    {
                        PesGetUserHomes.Add("dwelling_type" + i, "No Information");
                    }
                    if (drPesGetUserHomes["dwelling_code"].ToString() != "")
                    {
                        PesGetUserHomes.Add("dwelling_code" + i, drPesGetUserHomes["dwelling_code"].ToString());
                    }
                    else
                    {
                        PesGetUserHomes.Add("dwelling_code" + i, "No Information");
                    }
                }
            }
            return WriteJson(new DataWrapper<Dictionary<string, string>>(PesGetUserHomes));
        }

        #region Private Methods

        /// <summary>
        /// Converts an object into a Json stream.
        /// </summary>
        /// <param name="value">The object to serialize as Json.</param>
        /// <returns>The Stream.</returns>
        private static Stream WriteJson(object value)
        {
            // JavaScriptSerializer turns dictionaries into JSON objects and null into the literal
            // null. It throws InvalidOperationException once the output passes its default
            // MaxJsonLength, so a very large result set fails here.
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The MemoryStream wraps the finished UTF-8 bytes and starts at position 0, so the
            // caller can read or return it directly. The caller owns the stream, and each call
            // creates a new one.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(serializer.Serialize(value)));
            return ms;

        }

        #endregion
    }
}
