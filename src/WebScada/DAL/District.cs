/*
 * Maintains the district tree that groups stations and renders it as text for a tree view. Each
 * write method calls its own stored procedure on a new connection and turns the result into a
 * bool, a new ID or a flag-and-message tuple. GetTreeView reads up to three result sets and writes
 * one comma-separated entry per row. A failure anywhere replaces the whole text with an error
 * message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL
{
    public class District
    {
        private string _DistrictName;

        internal int DistrictID { get; set; }
        internal string DistrictName
        {
            get { return _DistrictName; }
            set
            {
                // Blank names are rejected with ArgumentNullException, including empty or
                // whitespace strings that are not null.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _DistrictName = value;
            }
        }
        internal int? ParentDistrictID { get; set; }
        internal int Sort { get; set; }

        internal static bool Init()
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_District_Init";
                    con.Open();
                    // True only if exactly one row was affected.
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        internal static decimal Create(string DistrictName, int ParentDistrictID)
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_District_Create]";
                    cmd.Parameters.Add("@DistrictName", SqlDbType.NVarChar, 50).Value = DistrictName;
                    cmd.Parameters.Add("@ParentDistrictID", SqlDbType.Int).Value = ParentDistrictID;
                    con.Open();
                    // The scalar is unboxed as decimal, so the procedure must return a decimal
                    // value; any other type throws InvalidCastException.
                    return (decimal)cmd.ExecuteScalar();
                }
            }
        }

        internal static Tuple<bool, string> Delete(int DistrictID)
        {
            Tuple<bool, string> result = null;
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_District_Delete]";
                    cmd.Parameters.Add("@DistrictID", SqlDbType.Int).Value = DistrictID;
                    con.Open();
                    // Result codes: -1 means the district still holds stations or child districts,
                    // and 1 means deleted. 0 and any other value report failure, with a message
                    // that the default district may not be deleted.
                    switch ((int)cmd.ExecuteScalar())
                    {
                        case -1:
                            result = Tuple.Create<bool, string>(false, "该分区包含站点或嵌套分区不允许被删除");
                            break;
                        case 1:
                            result = Tuple.Create<bool, string>(true, "删除成功");
                            break;
                        case 0:
                        default:
                            result = Tuple.Create<bool, string>(false, "删除失败，可能的原因包括该分区是默认分区不允许被删除。");
                            break;

                    }
                }
            }
            return result;
        }

        internal static bool Update(int DistrictID, string DistrictName)
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_District_Update]";
                    cmd.Parameters.Add("@DistrictID", SqlDbType.Int).Value = DistrictID;
                    // No size is given here, so the parameter length follows the value.
                    cmd.Parameters.Add("@DistrictName", SqlDbType.NVarChar).Value = DistrictName;
                    con.Open();
                    // True only if exactly one row changed.
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        public static string GetTreeView()
        {
            StringBuilder output = new StringBuilder();
            try
            {
                using (SqlConnection con = new SqlConnection(DB.ConnectionString))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[dbo].[usp_TreeView_GetTreeView]";
                        con.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // First-set rows write their two integer columns and the
                                    // encoded name. "\\n" emits a backslash and the letter n
                                    // rather than a line break, so the whole text stays on one
                                    // line.
                                    output.AppendFormat("{0},{1},{2}\\n", reader.GetInt32(0), reader.GetInt32(1), HttpUtility.HtmlEncode(reader.GetString(2)));
                                }

                                // The second set is read only if the first had rows, and the third
                                // only if the second had rows. An empty earlier set therefore
                                // hides the later ones.
                                if (reader.NextResult())
                                {
                                    if (reader.HasRows)
                                    {
                                        while (reader.Read())
                                        {
                                            // Second-set rows are marked with an S prefix to tell
                                            // them apart from first-set rows.
                                            output.AppendFormat("S{0},{1},{2}\\n", reader.GetInt32(0), reader.GetInt32(1), HttpUtility.HtmlEncode(reader.GetString(2)));
                                        }
                                        if (reader.NextResult())
                                        {
                                            while (reader.Read())
                                            {
                                                // Third-set rows get an R prefix, and their second
                                                // number gets S, so it names an S entry from the
                                                // second set.
                                                output.AppendFormat("R{0},S{1},{2}\\n", reader.GetInt32(0), reader.GetInt32(1), HttpUtility.HtmlEncode(reader.GetString(2)));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { output = new StringBuilder(BLL.Common.GetErrorMessage(ex)); }
            // On error this holds only the message, never a partial tree.
            return output.ToString();
        }
    }
}
