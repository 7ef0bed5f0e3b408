/*
 * An ASMX web service for leave records and student login. Each web method checks its inputs, runs
 * parameterized SQL through DBHelper and writes a JSON or plain-text reply through
 * WriteText2Context. Because WriteText2Context ends the response with Response.End, which raises
 * ThreadAbortException, the methods catch that exception separately so it is not handled as a
 * database error. Login stores a fresh uuid on the account, and NewRecord later requires that id
 * and uuid pair to match.
 */
using System;
using System.Web.Services;
using System.Data;
using MySql.Data.MySqlClient;

namespace Leave
{   
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]    
    
    public class Leave : WebService
    {   
		string yes = "success";
		/// <summary>
		/// Plain-text reply used when a required argument is empty; it is not JSON.
		/// </summary>
		string no = "fail";

		//添加请假
        [WebMethod]
        public void NewRecord(string id,string start,string end,string type,string remark,string uuid)
        {   if (id == "" || start == "" || end == "" || type == "" || remark == ""){
                WriteText2Context(no);
                return;
            }
            // The id and uuid pair must match exactly one account, which ties the request to the
            // uuid issued by the latest Login; uuid itself is not checked for empty.
            string sql = "SELECT * FROM account WHERE id = @id AND uuid = @uuid";
            try
            {   int count = DBHelper.ExecSqlQuery(sql, new MySqlParameter("@id", id), new MySqlParameter("@uuid", uuid)).Rows.Count;
                // Reply codes: 2001 means inserted, 2004 means the insert failed, 2003 means no
                // matching account, and 2002 means several matches or a failed query.
                if (count == 1) {//合法的请假请求
                try{
                        string timeNow = System.DateTime.Now.ToString();
                        // New records always start with status '2', and created and updated both
                        // get the same local-time string.
                        DBHelper.ExecSQLNoQuery("INSERT INTO record (id,start,end,type,remark,status,created,updated) VALUES (@id,@start,@end,@type,@remark,'2',@created,@updated)",
                            new MySqlParameter("@id", id),
                            new MySqlParameter("@start", start),
                            new MySqlParameter("@end", end),
                            new MySqlParameter("@type", type),
                            new MySqlParameter("@remark", remark),
                            new MySqlParameter("@created", timeNow),
                            new MySqlParameter("@updated", timeNow));
                        WriteText2Context(DBHelper.AddNewRecordJson(2001, "success"));
                    }    
                catch (System.Threading.ThreadAbortException ){
                    ;} 
                catch (MySqlException ex) /*数据库插入异常*/ {
                        WriteText2Context(DBHelper.AddNewRecordJson(2004, "数据库异常" + ex.Message));
                    }

                } else if (count == 0) {
                WriteText2Context(DBHelper.AddNewRecordJson(2003, "非法操作！"));
                }else{
                WriteText2Context(DBHelper.AddNewRecordJson(2002, "数据库错误，请联系开发人员"));
                }
          } catch (System.Threading.ThreadAbortException ){
              ;
          } catch (MySqlException ex) /*数据库查询异常*/ {
                WriteText2Context(DBHelper.AddNewRecordJson(2002, "数据库异常" + ex.Message));
         }

        }

        //查询请假记录
        [WebMethod]
        public void QueryRecord(string id)
        {
            // An empty id gets the plain "fail" text, and return stops the method there.
            if (id == "") {
                WriteText2Context(no);
            return;}
            // Rows are listed newest first; MakeJson needs the start and status columns of record
            // and rewrites status from the start time.
            DataTable dt = DBHelper.ExecSqlQuery("SELECT * FROM record WHERE id = @id order by created desc", new MySqlParameter("@id", id));
            string jsonStr = DBHelper.MakeJson(dt);
            WriteText2Context(jsonStr);
        }

		//查询全部请假记录
        [WebMethod]
        public void QueryAllRecord()
        {
            DataTable dt = DBHelper.ExecSqlQuery("SELECT * FROM record order by created desc");
            string jsonStr = DBHelper.MakeJson(dt);
            WriteText2Context(jsonStr);
        }

		//查询全部学生
        [WebMethod]
        public void QueryAllStudent()
        {
            DataTable dt = DBHelper.ExecSqlQuery("SELECT * FROM student");
            // Uses DataTable2Json, so student values keep their column types in the JSON, unlike
            // the string-only record output.
            string jsonStr = DBHelper.DataTable2Json(dt);
            WriteText2Context(jsonStr);
        }

        //登陆
        [WebMethod]
        public void Login(string id,string pwd)
        {
			// A new uuid is generated on every login attempt, and it is saved only when id and pwd
			// match.
			string uuid = Guid.NewGuid().ToString();
            
			// The UPDATE and the SELECT run as one batch; the UPDATE returns no rows, so the
			// DataTable is filled from the SELECT, whose row includes the uuid that was just
			// stored.
			string sql = "UPDATE account SET uuid = @uuid WHERE id = @id AND pwd = @pwd" + ";" + "SELECT student.*, account.uuid FROM student INNER JOIN account ON account.id = @id AND account.pwd = @pwd" + " AND student.id = @id";
            string jsonStr = "";
            try
            {
                DataTable dt = DBHelper.ExecSqlQuery(sql,
                    new MySqlParameter("@uuid", uuid),
                    new MySqlParameter("@id", id),
                    new MySqlParameter("@pwd", pwd));
                int count = dt.Rows.Count;
                // Exactly one row means success (1001) and returns the student columns plus uuid;
                // zero rows means a wrong id or password (1002); more rows means 1003.
                if (count == 1)
                {
                    jsonStr =  DBHelper.UserInfoJson(1001,dt,"登陆成功");
                }
                else if (count == 0)
                {
                    jsonStr = DBHelper.UserInfoJson(1002,null,"学号或者密码错误");
                }else
                {
                    jsonStr = DBHelper.UserInfoJson(1003,null,"数据库错误，请联系开发人员");
                }
                WriteText2Context(jsonStr);
            }
             catch (System.Threading.ThreadAbortException ){ ;
             } catch (MySqlException ex) /*数据库插入异常*/
            {
                // The error reply carries the exception message followed by the full SQL text.
                jsonStr = DBHelper.UserInfoJson(1003, null,ex.Message + "\n" + sql);
                WriteText2Context(jsonStr);
            }
        }
 

        /// <summary>
        /// Sets UTF-8 for the response, writes the text and ends the response; Response.End throws
        /// ThreadAbortException, so no code after this call runs in the caller.
        /// </summary>
        private void WriteText2Context(string text) {
            Context.Response.Charset = "utf-8";
            Context.Response.ContentEncoding = System.Text.Encoding.GetEncoding("utf-8");
            Context.Response.Write(text);
            Context.Response.End();
        }

    }
}
