/*
 * Stores, lists, deletes and retrieves uploaded files as rows of a SQL Server media table with id,
 * fileName, description and binary fileContent columns. VideoPortlet is the hosting page and does
 * nothing on load. DBTool's static methods each open their own connection from the MyDbConn
 * connection string and share no other state. Retrieval reads a row's blob in 100-byte chunks into
 * either a file under a given directory or a byte array.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;



namespace SilverlightWeb.portlets.Silverlight_sample
{
    public partial class VideoPortlet : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Put user code to initialize the page here
        }
    }
    
    
    public class DBTool {
        
        /// <summary>
        /// Resolved from configuration when DBTool's static fields initialize; a missing MyDbConn
        /// entry makes this lookup throw.
        /// </summary>
        private static String dbConn = System.Configuration.ConfigurationManager.ConnectionStrings["MyDbConn"].ToString();

        /// <summary>
        /// Loads the whole file into memory, rejecting an empty one, and hands it to the byte-array
        /// overload; the stored name and description come from the caller, not from the path.
        /// </summary>
        public static void sendToDb(String filePath, String fileName, String desc) {
            using (System.IO.FileStream fileIn = System.IO.File.OpenRead(filePath)) {
	        if (fileIn.Length == 0) {
	            throw new ApplicationException("Empty File");
	        }
            BinaryReader reader = new BinaryReader(fileIn);
            Byte[] file = reader.ReadBytes((int) fileIn.Length);
	        sendToDb(file, fileName, desc);
            reader.Close();
            fileIn.Close();
            }

	    }

        
        /// <summary>
        /// Returns false on any exception and true once the DELETE runs, even when no row had that
        /// id, since the affected-row count is ignored.
        /// </summary>
        public static bool deleteInDB(long id) {

            try
            {
                using (SqlConnection connection = new SqlConnection(dbConn))
                {
                    SqlCommand command = new SqlCommand(@"DELETE FROM media WHERE id=@Id;", connection);
                    command.Parameters.Add("@Id", SqlDbType.BigInt).Value = id;
                    connection.Open();

                    command.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
	}

        public static void sendToDb(Byte[] fileContent, String fileName, String desc) {
    using (SqlConnection connection = new SqlConnection(dbConn)) {
            SqlCommand command = new SqlCommand(@"INSERT INTO media (description, fileName, fileContent) Values(@Description, @FileName, @FileContent);", connection);
            command.Parameters.Add("@Description", SqlDbType.VarChar, 256).Value = desc;
            command.Parameters.Add("@FileName", SqlDbType.VarChar, 128).Value = fileName;
            command.Parameters.Add("@FileContent", SqlDbType.VarBinary, fileContent.Length).Value = fileContent;

            connection.Open();
            command.ExecuteNonQuery();
        }
    }

        
        
   
	
    /// <summary>
    /// Writes the content of row fileid to a file in tempPath named after its stored fileName and
    /// returns that path, or null when no row matches; a non-numeric fileid makes long.Parse throw.
    /// The file stays on disk for the caller.
    /// </summary>
    public static String getFromDB(String tempPath, String fileid) {

        BinaryWriter bWrite;
        int ChunkSize = 100;
        byte[] Buffer = new byte[ChunkSize];
	    long retval;


        String filePath = null;

        SqlConnection conn = new SqlConnection(dbConn);

        try {
            SqlCommand command = new SqlCommand(@"SELECT fileName, fileContent from  media WHERE id = @FileId;", conn);
            
            command.Parameters.Add("@FileId", SqlDbType.BigInt).Value = long.Parse(fileid);
            
        conn.Open();

            // SequentialAccess streams the blob rather than buffering the whole row, so columns
            // must be read in order: fileName (0) before fileContent (1).
            SqlDataReader resultSet = command.ExecuteReader(CommandBehavior.SequentialAccess);
         
        if (resultSet.Read())
	    {
                String fileName = Path.GetFileName((String) resultSet[0]);
	        filePath = Path.Combine(tempPath, fileName);

	        // The name must be non-empty and resolve inside tempPath; trimming and re-adding one
	        // separator keeps a sibling folder that shares tempPath's prefix from passing
	        // StartsWith, and an empty tempPath means the current directory.
	        String baseDir = Path.GetFullPath(String.IsNullOrEmpty(tempPath) ? "." : tempPath)
	            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
	        if (String.IsNullOrEmpty(fileName) || !Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
	        {
	            throw new ApplicationException("Invalid file name");
	        }

            using (FileStream newFile = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
	        bWrite = new BinaryWriter(newFile);

	        // Set the starting position of the data stream and the length of the data stream

	        long StartIndex = 0;
	        retval = resultSet.GetBytes(1, StartIndex, Buffer, 0, ChunkSize);

	        // A full chunk means more may follow, and the first short read ends the loop: a
	        // 250-byte blob reads 100, 100, then 50, and those 50 are written below; exactly 200
	        // bytes ends with a read of 0.
	        while (retval == ChunkSize)
	        {
	            bWrite.Write(Buffer);
	            StartIndex += ChunkSize;
                    retval = resultSet.GetBytes(1, StartIndex, Buffer, 0, ChunkSize);
	        }

	        bWrite.Write(Buffer, 0, (int)retval);

                bWrite.Flush();
                bWrite.Close();
                newFile.Close();
            }
	    }
            resultSet.Close();
            conn.Close();
	} finally {
            if( conn != null) conn.Dispose();
	   
            // let other funstions to handle the output file after this	        
	}
	

	return filePath;
    }



    /// <summary>
    /// Same chunked read as getFromDB but into memory; returns an empty array when no row has that
    /// id.
    /// </summary>
    public static byte[] getFileContent(String fileid) {

        BinaryWriter bWrite;
        int ChunkSize = 100;
        byte[] Buffer = new byte[ChunkSize];
	    long retval;

        SqlConnection conn = new SqlConnection(dbConn);

        try {
            SqlCommand command = new SqlCommand(@"SELECT fileName, fileContent from  media WHERE id = @FileId;", conn);
            
            command.Parameters.Add("@FileId", SqlDbType.BigInt).Value = long.Parse(fileid);
            
        conn.Open();

            SqlDataReader resultSet = command.ExecuteReader(CommandBehavior.SequentialAccess);
            using (MemoryStream newFile = new MemoryStream()) {
        if (resultSet.Read())
	    {
                bWrite = new BinaryWriter(newFile);

	        // Set the starting position of the data stream and the length of the data stream

	        long StartIndex = 0;
                retval = resultSet.GetBytes(1, StartIndex, Buffer, 0, ChunkSize);

	        while (retval == ChunkSize)
	        {
	            bWrite.Write(Buffer);
	            StartIndex += ChunkSize;
                    retval = resultSet.GetBytes(1, StartIndex, Buffer, 0, ChunkSize);
	        }

	        bWrite.Write(Buffer, 0, (int)retval);

                bWrite.Flush();
                bWrite.Close();
	    }
            resultSet.Close();
            conn.Close();

        return newFile.ToArray();
            }
	} finally {
            if( conn != null) conn.Dispose();
	}
    }

        /// <summary>
        /// Lists every row's id, fileName and description without loading content; the casts need a
        /// bigint id and non-NULL strings, and url is left for the caller to set.
        /// </summary>
        public static List<FileInfo> getfileInfos() 
        {

            List<FileInfo> fileList = new List<FileInfo>();
            
            using (SqlConnection connection = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MyDbConn"].ToString()))
            {               
                SqlCommand command = new SqlCommand(@"SELECT id, fileName, description FROM media", connection);


                connection.Open();
            
                SqlDataReader resultSet = command.ExecuteReader(CommandBehavior.CloseConnection);
              


                while (resultSet.Read())
                {
                    FileInfo file = new FileInfo();
                    file.id = (long) resultSet[0];
                    file.name = (String)resultSet[1];
                    file.description = (String)resultSet[2];
                    fileList.Add(file);
                }

                resultSet.Close();
            }
	
	

        return fileList;
    }
}
}
