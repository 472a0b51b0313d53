/*
 * Runs the built program as a child process under mono, learns its base address from the first
 * line it prints, and gives tests helpers to post to its operations and unpack the JSON answers.
 * ServiceCollection makes xunit build one ServiceFixture for every class in the "service"
 * collection and dispose it, which kills the process, after them. Db reaches the same MySQL
 * database directly through the connection string in the test assembly's config, opening a new
 * connection for each call, so the database itself is the only state its calls share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using MySqlConnector;
using Xunit;

namespace MellaNor.Tests
{
    /// <summary>
    /// Starts the program as the README does (mono MellaNor.exe, with its own App.config beside it)
    /// and calls its operations over HTTP.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string JsonType = "application/json";
        private readonly Process process;
        private readonly HttpClient http = new HttpClient();

        public ServiceFixture()
        {
            string line;
            process = StartProgram("MellaNor.exe", out line);
            // The address runs from the first "http" in that line to its end; operation names are
            // appended to it directly.
            BaseAddress = line.Substring(line.IndexOf("http"));
        }

        /// <summary>Starts a program built beside the tests with mono, as the README does, and gives the first line it prints.</summary>
        public static Process StartProgram(string exeName, out string line)
        {
            // CodeBase is a URI, so it is turned into a local path before its folder is taken; the
            // program must sit beside the test assembly.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceFixture).Assembly.CodeBase).LocalPath), exeName);
            // Standard output is redirected so its first line can be read here; standard error is
            // kept for the failure message below.
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // ReadLine blocks until the program prints a line; null means its output closed
            // without one.
            line = process.StandardOutput.ReadLine();
            if (line == null)
                throw new InvalidOperationException(exeName + " did not start: " + process.StandardError.ReadToEnd());
            return process;
        }

        public string BaseAddress { get; private set; }

        public string Post(string operation, string body, string contentType = "text/plain")
        {
            // The call blocks on Result; plain text suits the slash-separated bodies, and JsonType
            // is passed for the /json operations.
            HttpResponseMessage response = http.PostAsync(BaseAddress + operation, new StringContent(body, Encoding.UTF8, contentType)).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // The body is read first so that a failing status shows the service's own error text
            // as the assertion message.
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }

        public string Get(string operation)
        {
            // GetStringAsync throws for a non-success status, so no assertion is needed here.
            return http.GetStringAsync(BaseAddress + operation).Result;
        }

        public static Dictionary<string, object> Json(string text)
        {
            // JavaScriptSerializer decodes nested objects as Dictionary<string, object> and arrays
            // as ArrayList, which Data and Codes cast to.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
        }

        /// <summary>The "Data" object of an answer wrapped in DataWrapper&lt;T&gt;.</summary>
        public static Dictionary<string, object> Data(string text)
        {
            return (Dictionary<string, object>)Json(text)["Data"];
        }

        /// <summary>The given field of each entry of an advice list (ideas, tips, routine tasks); the list's empty places are left out.</summary>
        public static string[] Codes(Dictionary<string, object> answer, string field)
        {
            // OfType keeps just the dictionaries; the string cast throws if the field holds a
            // number or another object.
            return ((ArrayList)answer["Data"]).OfType<Dictionary<string, object>>().Select(d => (string)d[field]).ToArray();
        }

        public void Dispose()
        {
            // Waiting after Kill means the process has ended before the fixture is gone.
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>Rows the tests insert, by parameterized SQL, into the database of the program's App.config.</summary>
    public static class Db
    {
        /// <summary>
        /// Read once, from the test assembly's own configuration file.
        /// </summary>
        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["connectionString"].ConnectionString;

        /// <summary>Runs the SQL with values bound to @p0, @p1, ... and answers the first column of the first row.</summary>
        public static object Run(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                // The i-th value binds to @p followed by i, so callers write @p0, @p1 in the order
                // they pass values.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                // Answers null when there is no row; AddUser uses this to get the id from its
                // trailing SELECT.
                return command.ExecuteScalar();
            }
        }

        public static void Clear()
        {
            // All deletes go in one round trip, in the order written.
            Run("DELETE FROM feedback; DELETE FROM webservice_list; DELETE FROM ideas; DELETE FROM tips; DELETE FROM routine_tasks; DELETE FROM user_homes;" +
                "DELETE FROM users; DELETE FROM sponsors; DELETE FROM features; DELETE FROM dwelling_types; DELETE FROM countries_states;");
        }

        public static void AddSponsor(string promoCode)
        {
            // The change times w1, s1 and l1 match the Welcome, Sponsor and Logo values that the
            // reopen test posts.
            Run("INSERT INTO sponsors (promo_code, welcome_image, welcome_image_chg_time, icompany_name, ilogo_pic_chg_time, spon_change_time, sponsor_status) VALUES (@p0, @p1, 'w1', @p2, 'l1', 's1', 'active')",
                promoCode, promoCode + ".png", promoCode + " Inc");
        }

        public static int AddUser(string userName, string password, string sponsor)
        {
            // LAST_INSERT_ID is read on the same connection as the insert; Convert accepts
            // whichever integer type the driver returns.
            return Convert.ToInt32(Run("INSERT INTO users (user_name, password, sponsor) VALUES (@p0, @p1, @p2); SELECT LAST_INSERT_ID();", userName, password, sponsor));
        }

        public static void AddHome(int userId, int homeNumber)
        {
            // INSERT IGNORE lets a second home reuse dwelling type 2 without failing; the features
            // are stored as the quoted list "'AC','POOL'".
            Run("INSERT IGNORE INTO dwelling_types VALUES (2, 'Flat');" +
                "INSERT INTO user_homes VALUES (@p0, @p1, @p2, 2, @p3, 'expert', 'US', 'CA', 'high', 'save-energy', 'me@home.example')",
                userId, homeNumber, "Home " + homeNumber, "'AC','POOL'");
        }

        public static void AddIdea(string code, string excludedFeatures)
        {
            Run("INSERT INTO ideas (idea_code, idea_title, idea_excluded_features) VALUES (@p0, @p1, @p2)", code, "Idea " + code, excludedFeatures);
        }

        public static void AddTip(string code, string excludedFeatures)
        {
            Run("INSERT INTO tips (tip_code, tip_title, tip_excluded_features) VALUES (@p0, @p1, @p2)", code, "Tip " + code, excludedFeatures);
        }

        public static void AddRoutineTask(string code, string excludedFeatures)
        {
            Run("INSERT INTO routine_tasks (task_code, rc_task_title, rc_excluded_features) VALUES (@p0, @p1, @p2)", code, "Task " + code, excludedFeatures);
        }
    }
}
