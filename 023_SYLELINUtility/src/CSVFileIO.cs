/*
 * Loads a comma-separated text file into a DataTable whose columns all hold strings. The public
 * entry point opens the file, builds an empty table, takes column names from the first line and
 * then adds one row for each remaining line, so the reader must be consumed in that order. Lines
 * are split at every comma with no handling of quotes, and the first column becomes the primary
 * key.
 */
using System;
using System.Data;
using System.IO;

namespace SYLELIN.Utility
{
    public static class CSVFileIO
    {
        #region Public Methods

        public static DataTable GetDataTableFromFile( string fileName, string tableName )
        {
            // Keeps constraints on, so a repeated value in the first column makes adding that row
            // throw.
            return GetDataTableFromFile( fileName, tableName, false );
        }

        public static DataTable GetDataTableFromFile( string fileName, string tableName, bool relaxConstraints )
        {
            if( !File.Exists( fileName ) )
            {
                throw new ArgumentException( fileName +  " does not exist." );
            }

            using( StreamReader reader = File.OpenText( fileName ) )
            {
                DataTable table = CreateTable( tableName );

                // BeginLoadData suspends constraint checking and index upkeep, which lets rows
                // that repeat a first-column value be added.
                if( relaxConstraints )
                {
                    table.BeginLoadData();
                }

                CreateColumnsFromFirstLine( table, reader );
                PopulateTableUntilEOF( table, reader );

                return table;
            }
        }

        private static DataTable CreateTable( string tableName )
        {
            return new DataTable( tableName );
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Header names are kept exactly as split, without trimming, so "a, b" gives columns "a"
        /// and " b"; only the first column goes into the primary key.
        /// </summary>
        private static void CreateColumnsFromFirstLine( DataTable table, StreamReader streamReader )
        {
            string[] values = streamReader.ReadLine().Split( ',' );
            table.PrimaryKey = null;
            bool bFirst = true;
            foreach( string col in values )
            {
                DataColumn column = new DataColumn( col, System.Type.GetType( "System.String" ) );
                table.Columns.Add( column );
                if( bFirst )
                {
                    table.PrimaryKey = new DataColumn[]{column}; 
                    bFirst = false;
                }
            } 
        }

        private static void CreateGenericColumnNames( DataTable table, string line )
        {
            string[] values = line.Split( ',' );
            int idx = 0;

            foreach( string value in values )
            {
                string columnName = string.Format( "Column-{0}", idx++ );
                table.Columns.Add( columnName, System.Type.GetType( "System.String" ) );
            }
        }

        private static void PopulateTableUntilEOF( DataTable table, StreamReader streamReader )
        {
            string line = string.Empty;

            while( ( line = streamReader.ReadLine() ) != null )
            {
                AddDataRowToTable( line, table );
            }
        }

        private static void AddDataRowToTable( string line, DataTable dataTable )
        {
            string[] values = line.Split( ',' );

            // A line whose count of comma-separated parts differs from the header's throws and
            // stops the whole load; a blank line has one part, so it throws whenever the header
            // has more than one column.
            if( values.Length != dataTable.Columns.Count )
            {
                throw new InvalidOperationException( "Unexpected number of values in CSV file." );
            }

            int idx = 0;
            DataRow newRow = dataTable.NewRow();

            foreach( string value in values )
            {
                // Values are trimmed, unlike header names, and are stored by position.
                newRow[idx++] = value.Trim();
            }

            dataTable.Rows.Add( newRow );
        }
        #endregion Private Methods
    }
}
