/*
 * Database access and JSON text building for the leave service. ExecSQLNoQuery and ExecSqlQuery
 * each open their own connection through GetConn and close it in a finally block, so nothing is
 * shared between calls apart from the configured connection string. Query results come back as a
 * detached DataTable, which the JSON builders then turn into text. DataTable2Json serializes typed
 * values, while MakeJson and UserInfoJson concatenate every value as an escaped string. MakeJson
 * also rewrites each row's status from its start time before emitting it.
 */
using System.Collections;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Web;
using System.Web.Script.Serialization;
using System.Configuration;

namespace Leave
{
    public class DBHelper
    {   
        public static void ExecSQLNoQuery(string sql){
            // An empty parameter array makes AddRange a no-op, so plain SQL goes through the same
            // path.
            ExecSQLNoQuery(sql, new MySqlParameter[0]);
        }

        public static void ExecSQLNoQuery(string sql, params MySqlParameter[] parameters){
            //创建连接
            MySqlConnection conn = GetConn();
            // The finally block closes the connection even when the command throws, and the
            // exception still reaches the caller.
            try
            {
                //构建命令
                MySqlCommand cmd = new MySqlCommand(sql,conn);
                cmd.Parameters.AddRange(parameters);
                //执行命令无返回
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        public static DataTable ExecSqlQuery(string sql) 
        {
            // Passes an empty parameter array, the same way as the no-parameter ExecSQLNoQuery
            // overload.
            return ExecSqlQuery(sql, new MySqlParameter[0]);
        }

        public static DataTable ExecSqlQuery(string sql, params MySqlParameter[] parameters) 
        {
            //创建连接
			MySqlConnection conn = GetConn();
            // The DataTable is filled completely before the finally block closes the connection,
            // so the returned table stays readable afterwards.
            try
            {
                //构建命令
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                //构建用于填充数据集的对象
                MySqlDataAdapter adp = new MySqlDataAdapter(cmd);
                //构建填充数据集的数据库
                DataTable dt = new DataTable();
                //填充数据
                adp.Fill(dt);
                //返回
                return dt;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Reads the "myConn" entry from the application configuration and returns the connection
        /// already open, so the caller owns it and must close it.
        /// </summary>
        private static MySqlConnection GetConn()
        {
            //构建连接对象数据库
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["myConn"].ConnectionString);
            //打开数据库连接
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Builds one name-to-value dictionary per row and serializes the list, so the result is an
        /// array of objects with typed values; a table with no rows gives "[]".
        /// </summary>
        public static string DataTable2Json(DataTable dt)
        {
			JavaScriptSerializer serializer = new JavaScriptSerializer();
            ArrayList al = new ArrayList();
            foreach (DataRow dr in dt.Rows) {
			
				Dictionary<string,object> dict = new Dictionary<string,object>();
            	foreach (DataColumn dc in dt.Columns) {
                	dict.Add(dc.ColumnName, dr[dc.ColumnName]);
				}
				al.Add(dict);
			}
            return serializer.Serialize(al);
        }

        //制作Json
        public static string MakeJson(DataTable dt)
        {
            // Column order from the table decides the key order in each object and the index j
            // used to read values.
            List<string> colNameList = MakeColNameList(dt);
            string allSum = "";
            for (int i = 0; i<dt.Rows.Count; i++){
                string sum = "";
                for (int j = 0; j<colNameList.Count; j++) {
                    // The table must have "start" and "status" columns; the status cell is
                    // overwritten in the DataTable before the row's values are read, so the output
                    // shows the derived status.
                    dt.Rows[i]["status"] = ChangeStatus(dt.Rows[i]["start"].ToString(),dt.Rows[i]["status"].ToString());
                    // A comma follows every field except the last; a row with columns a and b
                    // becomes "a":"x","b":"y".
                    if (j < colNameList.Count -1) {
                        sum = sum +  "\"" + colNameList[j] + "\":\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\",";

                    }else {
                        sum =  sum +  "\"" + colNameList[j] + "\":\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\"";
                    }
                }
                // Objects are joined the same way, so two rows give [{...},{...}] and zero rows
                // give [].
                if (i < dt.Rows.Count -1) {
                    allSum = allSum + "{" + sum + "},";
                }else {
                    allSum = allSum +  "{" + sum + "}";
                }
            }
            return "[" + allSum +"]";
        }
        
        /// <summary>
        /// Only statuses "2" and "1" change, and only when the current time is later than the
        /// start: "2" becomes "3" and "1" becomes "4"; any other status, or a start that does not
        /// parse, is returned unchanged.
        /// </summary>
        private static string ChangeStatus(string startTime,string status)
        {  //比较当前时间跟请假开始时间
           DateTime dtNow = System.DateTime.Now;
           DateTime dtStart;
           if (!DateTime.TryParse(startTime, out dtStart)){
               return status;
           }
           if (DateTime.Compare(dtNow,dtStart)>0 && status == "2"){
               return "3";
           }
           if (DateTime.Compare(dtNow,dtStart)>0 && status == "1"){
               return "4";
           }
           return status;
        }


        //制作Json
        public static string UserInfoJson(int code,DataTable dt,string remark)
        {
            // The numeric code is written as a JSON string, e.g. 1001 becomes "code":"1001".
            string head = "\"code\":\"" + code + "\","; 
            // With a table, only row 0 is used, so the table must have at least one row, and the
            // remark argument is replaced by a single space.
            if (dt != null) {
                head = head + "\"remark\":\" \",";  
                List<string> colNameList = MakeColNameList(dt);
                for (int i = 0; i<colNameList.Count; i++){
                    if (i < colNameList.Count -1) {
                        head = head + "\"" + colNameList[i] + "\":\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[0][i].ToString()) + "\",";
                    }else {
                        head = head  + "\"" + colNameList[i] + "\":\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[0][i].ToString()) + "\"";
                    }
                }
                return "{" + head + "}";
            }else {
                // Without a table, the reply holds only code and remark, e.g.
                // {"code":"1002","remark":"..."}; the remark is inserted without escaping.
                head = "{" + head +  "\"remark\":" + "\"" + remark + "\"" + "}";
                return head;
            }
        }

        private static List<string> MakeColNameList(DataTable dt){  
            List<string> colNameList = new List<string>();
            foreach (DataColumn dc in dt.Columns) {
                colNameList.Add(dc.ColumnName);
            }
            return colNameList;
        }

        //制作Json
        public static string AddNewRecordJson(int code,string remark)
        {
            // Gives {"code":"2001","remark":"success"} for code 2001 and remark "success"; the
            // remark is not escaped here either.
            string head = "\"code\":" + "\"" + code + "\"" + ",\"remark\":" + "\"" + remark + "\""; 
            return "{" + head + "}";
        }

        /// <summary>
        /// Records the SQL text together with the current local time, formatted as a string, in a
        /// table named sql.
        /// </summary>
        private static void saveExecSQL(string sql){
            string timeNow = System.DateTime.Now.ToString();
            ExecSQLNoQuery("INSERT INTO sql (sql,created) VALUES (@sql,@created)",
                new MySqlParameter("@sql", sql),
                new MySqlParameter("@created", timeNow));
        }
    }
}
