/*
 * Presents a DataSet that has already been filled as a forward-only IDataReader. Fill stores the
 * DataSet, the record count and the connection, and resets a row cursor. Read and NextResult move
 * that cursor through the rows of the first table, and each supported value getter reads the
 * current row of that table. GetSchemaTable builds a per-column schema table once per Fill, then
 * enriches it from dictionary tables read over the stored connection; GetTable and GetFileId load
 * those tables once per connection string into a static cache shared by every instance. Fill must
 * come first, and Read must succeed before any value getter is used.
 */
using System;
using System.Data;
using System.Collections;

namespace Sage.Data.Pervasive {
    /// <summary>
    /// Holds no command of its own: all row data lives in the DataSet given to Fill, and only
    /// Tables[0] of it is ever read.
    /// </summary>
    public class tsDataReader : IDataReader {
        #region Member Fields

      /// <summary>
      /// Static cache of dictionary tables, keyed by the connection string followed by a suffix
      /// such as _fieldTable. Entries are added once and never removed or refreshed, so every
      /// reader on the same connection string sees the first copy loaded.
      /// </summary>
      private static Hashtable _metaDataTables=new Hashtable();
      /// <summary>
      /// Passed in by Fill and returned unchanged; the reader does not count rows itself.
      /// </summary>
      private int _recordsAffected=0;
      /// <summary>
      /// While this is null, reading members throw tsDataReaderException with "empty result set.",
      /// while FieldCount returns 0 and Read returns false.
      /// </summary>
      private DataSet _results=null;
      /// <summary>
      /// Index into Tables[0].Rows of the current row. Fill sets it to -1, so the first Read lands
      /// on row 0.
      /// </summary>
      private int _currentRow=0;
      /// <summary>
      /// Built on the first GetSchemaTable call after each Fill and returned unchanged afterwards.
      /// </summary>
      private DataTable _schemaTable=null;
      /// <summary>
      /// Used only by the metadata lookups in GetSchemaTable, which read its ConnectionString and
      /// create commands on it.
      /// </summary>
      private tsDbConnection _connection=null;
      #endregion

      #region Public Methods

      /// <summary>
      /// Must be called before any other member. It replaces the whole state, so one reader can be
      /// reused for a new DataSet; the DataSet is held by reference, and Dispose later disposes it.
      /// </summary>
      public void Fill(DataSet results, int recordsAffected, tsDbConnection connection) {
         this._connection=connection;
         // Clearing the cached schema forces GetSchemaTable to rebuild it for the new DataSet's
         // columns.
         this._schemaTable=null;
         this._results=results;
         // Starts before the first row, so Read must be called once before values can be read.
         // Reading earlier indexes row -1, which DataRowCollection rejects with its own exception
         // rather than tsDataReaderException.
         this._currentRow=-1;
         this._recordsAffected=recordsAffected;
      }

      public int RecordsAffected {
         get {
            return this._recordsAffected;
         }
      }

      public bool IsClosed {
         get {
            // Close does nothing, so the reader reports open even after Close or Dispose.
            return false;
         }
      }

      /// <summary>
      /// Advances the row cursor within Tables[0], not to another result set. Read delegates here,
      /// so both share one cursor and a call to either moves past a row. With 3 rows the cursor
      /// starts at -1, and successive calls give 0, 1 and 2, then false, leaving it at 2. With 0
      /// rows the test is -1 &lt; -1, so the first call returns false.
      /// </summary>
      public bool NextResult() {
         if (this._results==null) return false;
         bool valueReturn=( this._currentRow<(this._results.Tables[0].Rows.Count-1) );
         if (valueReturn) {
            this._currentRow++;
         }
         return valueReturn;
      }

      #endregion

      #region IDataReader Members

      public void Close () {
         // Leaves all state in place, so the reader can still be read after Close.
         return ;
      }

      public bool Read () {
         return this.NextResult();
      }

      public int Depth {
         get {
            // Nested readers are not offered, so depth is always 0.
            return 0;
         }
      }

      /// <summary>
      /// Builds the schema in two passes. The first adds one row per column of Tables[0] from the
      /// DataColumn's own properties; then GetSchemaDetails fills the dictionary-based columns for
      /// each source table name. The result is cached until the next Fill, so callers share, and
      /// can alter, the same instance.
      /// </summary>
      public DataTable GetSchemaTable () {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (this._schemaTable!=null) return this._schemaTable;

         // The schema table is named after the result table, whose name carries the
         // comma-separated list of source tables split below.
         this._schemaTable=new DataTable(this._results.Tables[0].TableName);

         //	This generic schema information for this table uses the names and ordinal positions of the columns as defined 
			//	in the COLUMNS table. Previously, this provider would base this information on the types of the first non-null 
			//	values in the result set; however, this was problematic when the value tests were inconclusive (e.g., null) or 
			//	dissonant (e.g., decimals stored in string columns).

         // column names 
			this._schemaTable.Columns.Add("ColumnName");

			// ordinal position of column 
			this._schemaTable.Columns.Add("ColumnOrdinal", typeof(int));

			// maximum column size 
			this._schemaTable.Columns.Add("ColumnSize", typeof(int));

			// number of digits in numeric precision 
			this._schemaTable.Columns.Add("NumericPrecision", typeof(int));

			// number of decimal digits in numeric precision 
			this._schemaTable.Columns.Add("NumericScale", typeof(int));

			// type of column with CLS representation 
			this._schemaTable.Columns.Add("DataType", typeof(System.Type));

			// type of column as native data type 
			this._schemaTable.Columns.Add("ProviderType", typeof(System.Data.DbType));

			// indicates long data 
			this._schemaTable.Columns.Add("IsLong", typeof(bool));


			// indicates nulls allowed 
			this._schemaTable.Columns.Add("AllowDBNull", typeof(bool));


			// column is read-only 
			this._schemaTable.Columns.Add("IsReadOnly", typeof(bool));


			// column contains versioning information 
			this._schemaTable.Columns.Add("IsRowVersion", typeof(bool));


			// indicates column unique constraint 
			this._schemaTable.Columns.Add("IsUnique", typeof(bool));


			// column is a part of key 
			this._schemaTable.Columns.Add("IsKeyColumn", typeof(bool));


			// column is auto-increment 
			this._schemaTable.Columns.Add("IsAutoIncrement", typeof(bool));


			// owner of the schema 
			this._schemaTable.Columns.Add("BaseSchemaName");


			// owner of the catalog 
			this._schemaTable.Columns.Add("BaseCatalogName");


			// owner of the table 
			this._schemaTable.Columns.Add("BaseTableName");


			// owner of the column. 
			this._schemaTable.Columns.Add("BaseColumnName");


         //added more fields to the schema table to support DDF metadata information
         this._schemaTable.Columns.Add("CorrespondenceCode", typeof(int));
         // The DDF columns added after BaseColumnName are left DBNull by the Rows.Add below, whose
         // array covers only the first eighteen columns. GetSchemaDetails sets them only for
         // result columns it finds in the field dictionary.
         this._schemaTable.Columns.Add("NativeFieldType", typeof(string));
         this._schemaTable.Columns.Add("Formatted", typeof(bool));
         this._schemaTable.Columns.Add("SectionNumber", typeof(int));
         this._schemaTable.Columns.Add("Miscellaneous", typeof(bool));
         this._schemaTable.Columns.Add("PluralDescription", typeof(bool));
         this._schemaTable.Columns.Add("DescriptionBreak", typeof(int));
         this._schemaTable.Columns.Add("DefaultWidth", typeof(int));
         this._schemaTable.Columns.Add("MinHeadWidth", typeof(int));
         this._schemaTable.Columns.Add("CountryCode", typeof(int));

         this._schemaTable.Columns.Add("NoReport", typeof(bool));
         this._schemaTable.Columns.Add("AuditRequired", typeof(bool));
         this._schemaTable.Columns.Add("NoDelete", typeof(bool));
         this._schemaTable.Columns.Add("Verify", typeof(bool));
         this._schemaTable.Columns.Add("Required", typeof(bool));

         this._schemaTable.Columns.Add("ExtendedEditionOnly", typeof(bool));
         this._schemaTable.Columns.Add("AlphaTextType", typeof(int));
         this._schemaTable.Columns.Add("AlphaRightJustify", typeof(bool));
         this._schemaTable.Columns.Add("AlphaCapitals", typeof(bool));
         this._schemaTable.Columns.Add("AlphaSwitchName", typeof(bool));
         this._schemaTable.Columns.Add("AlphaChoice", typeof(bool));
         this._schemaTable.Columns.Add("AlphaOperatorStamp", typeof(bool));
         this._schemaTable.Columns.Add("NumericDecimalPlaces", typeof(int));
         this._schemaTable.Columns.Add("NumericSupressPlaces", typeof(int));
         this._schemaTable.Columns.Add("NumericSigned", typeof(bool));
         this._schemaTable.Columns.Add("NumericPercent", typeof(bool));
         this._schemaTable.Columns.Add("NumericTotal", typeof(bool));
         this._schemaTable.Columns.Add("NumericCommas", typeof(bool));
         this._schemaTable.Columns.Add("NumericPrintZero", typeof(bool));
         this._schemaTable.Columns.Add("NumericNonZero", typeof(bool));
         this._schemaTable.Columns.Add("DateMonthYear", typeof(bool));
         this._schemaTable.Columns.Add("DateStamp", typeof(bool));
         this._schemaTable.Columns.Add("TimeElapsed", typeof(bool));
         this._schemaTable.Columns.Add("TimeStamp", typeof(bool));
         this._schemaTable.Columns.Add("NumItems", typeof(int));
         this._schemaTable.Columns.Add("InitialValue", typeof(int));
         this._schemaTable.Columns.Add("Bytes", typeof(int));
         this._schemaTable.Columns.Add("CustomField", typeof(bool));
         this._schemaTable.Columns.Add("Encrypted", typeof(bool));
         this._schemaTable.Columns.Add("SortFlag", typeof(int));

         // For a matched column, ListData holds a DataSet whose single table lists the alpha items
         // of that field; unmatched columns keep DBNull here.
         this._schemaTable.Columns.Add("ListData",typeof(DataSet));
   
         // Rows follow the column order of Tables[0], so each schema row's index equals its
         // ColumnOrdinal.
         foreach (DataColumn column in this._results.Tables[0].Columns) {
            // The CLR type's full name, for example System.Int32, is mapped to a DbType by the
            // parameter class for the ProviderType column.
            DbType dbtype=tsDbDataParameter.ToDbType(column.DataType.FullName);

            // Values are positional and must line up with the first eighteen columns above.
            // ColumnSize starts as DataColumn.MaxLength, which is -1 unless a length was set, and
            // NumericPrecision and NumericScale are fixed at -1. IsLong, IsRowVersion, IsKeyColumn
            // and IsAutoIncrement start false, the three other base names are null, and
            // BaseColumnName receives the column's Caption.
            this._schemaTable.Rows.Add(new object[]{
               column.ColumnName,
               column.Ordinal,
               column.MaxLength,
               -1,
               -1,
               column.DataType,
               dbtype,
               false,
               column.AllowDBNull,
               column.ReadOnly,
               false,
               column.Unique,
               false,
               false,null,null,null,
               column.Caption
            });
         }


         //This is a comma-seperated list, awkward to work with, but keeping the format
         //that it came in.
         string Table=this._results.Tables[0].TableName;
         // Names are split on commas only and not trimmed, so any spaces around a comma stay part
         // of the name passed to the lookup.
         string[] TableNames=Table.Split(new char[]{','});
         // A bare column name is matched against every table in turn, so when two tables define
         // the same field name, the later table's metadata overwrites the earlier one's.
         foreach (string tablename in TableNames) {
            GetSchemaDetails(tablename);
         }
            
      return this._schemaTable;
   }

      /// <summary>
      /// Disposes the DataSet handed to Fill, which the caller may still hold. The field is not
      /// cleared, so later calls still reach that DataSet.
      /// </summary>
      public void Dispose()
      {
         if (this._results!=null)
         {
            this._results.Dispose();
         }
      }

      /// <summary>
      /// The typed getters share one pattern: check for Fill, check the ordinal against the column
      /// count, convert the current row's value with Convert.ChangeType and unbox. Only
      /// InvalidCastException is translated, which covers DBNull and unconvertible types.
      /// FormatException from text such as "abc" and OverflowException pass through unchanged.
      /// Fractions round to even, so 2.5 gives 2 and 3.5 gives 4.
      /// </summary>
      public int GetInt32 (int i) {
         int intReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               intReturn=(int) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(int));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return intReturn;
      }

      #endregion

      #region Indexer

      /// <summary>
      /// Explicit implementation, reachable only through an IDataRecord or IDataReader reference.
      /// There is no ordinal check, so a bad index throws the DataRow's own exception.
      /// </summary>
      object System.Data.IDataRecord.this[int i] {
         get {
            if (this._results==null) throw new tsDataReaderException("empty result set.");
            return this._results.Tables[0].Rows[this._currentRow][i];
         }
      }

      /// <summary>
      /// Looks up the current row by column name; an unknown name throws from DataRow, not
      /// tsDataReaderException.
      /// </summary>
      public object this [string name] {
         get {
            if (this._results==null) throw new tsDataReaderException("empty result set.");
            return this._results.Tables[0].Rows[this._currentRow][name];
         }
      }

      #endregion

      #region IDataRecord Members

      /// <summary>
      /// Returns the raw boxed value, DBNull included, without the range check the typed getters
      /// use.
      /// </summary>
      public object GetValue (int i)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         return this._results.Tables[0].Rows[this._currentRow][i];
      }

      public bool IsDBNull (int i)
      {
         // DBNull.Value is a singleton, so reference comparison with == is enough.
         return GetValue(i)==DBNull.Value;
      }

      public long GetBytes (int i, long fieldOffset, byte[] buffer,
                                  int bufferoffset, int length)
      {
         // Byte and character streams by offset, Guids and nested readers are not offered; each of
         // these four calls throws.
         throw new tsDataReaderException("function not supported.");
      }

      public byte GetByte (int i)
      {
         byte byteReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count) {
            try {
               // Values outside 0 to 255, for example 300, raise OverflowException from the
               // conversion, and it is not caught.
               byteReturn=(byte) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(byte));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return byteReturn;
      }

      public Type GetFieldType (int i)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count)
         {
            // Reports the DataColumn type of the filled table, not a native database type.
            return this._results.Tables[0].Columns[i].DataType;
         }
         else
         {
            throw new tsDataReaderException("index out of range.");
         }
      }

      public decimal GetDecimal (int i)
      {
         decimal decimalReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count) {
            try {
               // String values are parsed with the current thread culture.
               decimalReturn=(decimal) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(decimal));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return decimalReturn;
      }

      public int GetValues (object[] values)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         // Copies no more values than either array holds. A 3-slot array against a 5-column row
         // receives the first 3 values, and 3 is returned. A null array throws
         // NullReferenceException here.
         int count=values.Length;
         object[] valuesFound=this._results.Tables[0].Rows[this._currentRow].ItemArray;
         count = (count<valuesFound.Length)?count:valuesFound.Length;
         for (int i=0; i<count; i++)
         {
            values[i] = valuesFound[i];
         }
         return count;
      }

      public string GetName (int i)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count)
         {
            return this._results.Tables[0].Columns[i].ColumnName;
         }
         else
         {
            throw new tsDataReaderException("index out of range.");
         }
      }

      public int FieldCount {
         get {
            // Before Fill this reports 0 columns instead of throwing, unlike the getters.
            if (this._results==null) return 0;
            return this._results.Tables[0].Columns.Count;
         }
      }

      public long GetInt64 (int i)
      {
         long longReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               longReturn=(long) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(long));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return longReturn;
      }

      public double GetDouble (int i)
      {
         double doubleReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               doubleReturn=(double) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(double));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return doubleReturn;
      }

      public bool GetBoolean (int i)
      {
         bool booleanReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               // Numbers convert as nonzero to true. Strings must read True or False, in any case,
               // or FormatException passes through.
               booleanReturn=(bool) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(bool));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return booleanReturn;
      }

      public Guid GetGuid (int i)
      {
         throw new tsDataReaderException("function not supported.");
      }

      public DateTime GetDateTime (int i)
      {
         DateTime dtReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               // Strings are parsed with the current culture. Numeric values cannot convert to
               // DateTime and raise InvalidCastException, which is reported as "invalid data
               // type."
               dtReturn=(DateTime) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(DateTime));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return dtReturn;
      }

      public int GetOrdinal (string name)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         // An unknown name makes Columns[name] return null, so the Ordinal access throws
         // NullReferenceException.
         return this._results.Tables[0].Columns[name].Ordinal;
      }

      public string GetDataTypeName (int i)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         // Returns the short CLR name, for example Int32, and has no range check.
         return this._results.Tables[0].Columns[i].DataType.Name;
      }

      public float GetFloat (int i)
      {
         float floatReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i < this._results.Tables[0].Columns.Count) {
            try {
               floatReturn=(float) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(float));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return floatReturn;
      }

      public IDataReader GetData (int i)
      {
         throw new tsDataReaderException("function not supported.");
      }

      public long GetChars (int i, long fieldoffset, char[] buffer,
                                  int bufferoffset, int length)
      {
         throw new tsDataReaderException("function not supported.");
      }

      public string GetString (int i)
      {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count) {
            // No conversion can fail here, because the value's ToString is returned; a DBNull
            // field yields String.Empty.
            return this._results.Tables[0].Rows[this._currentRow][i].ToString();
         } else {
            throw new tsDataReaderException("index out of range.");
         }
      }

      public char GetChar (int i) {
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count) {
            // Takes the first character of the text. An empty or DBNull value throws
            // IndexOutOfRangeException from the string indexer.
            return this._results.Tables[0].Rows[this._currentRow][i].ToString()[0];
         } else {
            throw new tsDataReaderException("index out of range.");
         }
      }

      public short GetInt16 (int i) {
         short shortReturn;
         if (this._results==null) throw new tsDataReaderException("empty result set.");
         if (i>=0 && i<this._results.Tables[0].Columns.Count) {
            try {
               shortReturn=(short) Convert.ChangeType(this._results.Tables[0].Rows[this._currentRow][i],typeof(short));
            }
            catch (InvalidCastException) {
               throw new tsDataReaderException("invalid data type.");
            }
         } else {
            throw new tsDataReaderException("index out of range.");
         }
         return shortReturn;
      }
   
      /// <summary>
      /// Runs once per source table named in the result table. It finds the file id and keys that
      /// file's field definitions by FIELD_NAME. Then, for each schema row whose name matches, it
      /// copies the field's settings into the DDF columns and attaches the field's alpha list.
      /// </summary>
      private void GetSchemaDetails(string tablename)
      {  	//gets DDF System table specific metadata
        
         //get file id for the table
         int fileID=GetFileId(tablename);

         //get the field table, which has the description of the fields and the alpha rows
         DataTable fieldTable=GetTable("_fieldTable","select * from DATA_DCT_FIELD_DEFS");
         // Both dictionary tables are loaded whole once per connection string and filtered in
         // memory by Select.
         DataTable alphaTable=GetTable("_alphaTable","select * from DATA_DCT_ITEM_ALPHAS");

         //save table rows in a hashtable for faster searching
         DataRow[] dre=fieldTable.Select(string.Format("FILE_ID={0}",fileID));
         // Hashtable.Add throws ArgumentException if one file has two fields with the same
         // FIELD_NAME, and the lookups below are case-sensitive.
         Hashtable ht=new Hashtable();
         foreach (DataRow dr in dre) {
            ht.Add((string)dr["FIELD_NAME"],dr);
         }

         //for each column in the base result set
         foreach (DataRow dr in this._schemaTable.Rows) {
            //get the column name
            string columnName=(string)dr["ColumnName"];

            //because of addition, subtraction, etc... the column name may be fully qualified
            //so now we need to strip out any extraneous info.
            bool found=true;
            // A dot at position 0 does not count. For table T and column T.AMOUNT, the text T. is
            // found at 0 and AMOUNT is kept. A name qualified with another table sets found to
            // false, so that column is left for that table's pass.
            int indexOfDot=columnName.IndexOf(".");
            if (indexOfDot>0) {
               int indexOfTable=columnName.IndexOf(string.Format("{0}.",tablename));
               if (indexOfTable>=0) {
                  columnName=columnName.Substring(indexOfTable+tablename.Length+1);
               } else {
                  found=false;
               }
            }

            // Unmatched columns keep the values from the first pass: MaxLength as ColumnSize and
            // DBNull in the DDF columns.
            if (found && ht.ContainsKey(columnName)) {
               //now get the type, width, length of the column
               dr["ColumnSize"]=((DataRow)ht[columnName])["BYTES"];
               // Values are assigned as stored; each must be convertible to the type of its schema
               // column, or the assignment throws ArgumentException.
               dr["IsKeyColumn"]=((DataRow)ht[columnName])["PRIMARY_KEY_FIELD"];
               dr["Required"]=((DataRow)ht[columnName])["REQUIRED"];


               //add manually ->
               dr["CorrespondenceCode"]=((DataRow)ht[columnName])["CORRESPONDENCE_CODE"];
               dr["NativeFieldType"]=((DataRow)ht[columnName])["FIELD_TYPE"];
               dr["Formatted"]=((DataRow)ht[columnName])["FORMATTED"];
               dr["SectionNumber"]=((DataRow)ht[columnName])["SECTION_NUM"];
               dr["Miscellaneous"]=((DataRow)ht[columnName])["MISCELLANEOUS"];
               dr["PluralDescription"]=((DataRow)ht[columnName])["PLURAL_DESCRIPTION"];
               dr["DescriptionBreak"]=((DataRow)ht[columnName])["DESCRIPTION_BREAK"];
               dr["DefaultWidth"]=((DataRow)ht[columnName])["DEFAULT_WIDTH"];
               dr["MinHeadWidth"]=((DataRow)ht[columnName])["MIN_HEAD_WIDTH"];
               dr["CountryCode"]=((DataRow)ht[columnName])["COUNTRY_CODE"];

               dr["NoReport"]=((DataRow)ht[columnName])["NO_REPORT"];
               dr["AuditRequired"]=((DataRow)ht[columnName])["AUDIT_REQUIRED"];
               dr["NoDelete"]=((DataRow)ht[columnName])["NO_DELETE"];
               dr["Verify"]=((DataRow)ht[columnName])["VERIFY"];
               dr["Required"]=((DataRow)ht[columnName])["REQUIRED"];

               dr["ExtendedEditionOnly"]=((DataRow)ht[columnName])["EXTENDED_EDITION_ONLY"];
               dr["AlphaTextType"]=((DataRow)ht[columnName])["ALPHA_TEXT_TYPE"];
               dr["AlphaRightJustify"]=((DataRow)ht[columnName])["ALPHA_RIGHT_JUSTIFY"];
               dr["AlphaCapitals"]=((DataRow)ht[columnName])["ALPHA_CAPITALS"];
               dr["AlphaSwitchName"]=((DataRow)ht[columnName])["ALPHA_SWITCH_NAME"];
               dr["AlphaChoice"]=((DataRow)ht[columnName])["ALPHA_CHOICE"];
               dr["AlphaOperatorStamp"]=((DataRow)ht[columnName])["ALPHA_OPERATOR_STAMP"];
               dr["NumericDecimalPlaces"]=((DataRow)ht[columnName])["NUMERIC_DECIMAL_PLACES"];
               dr["NumericSupressPlaces"]=((DataRow)ht[columnName])["NUMERIC_SUPPRESS_PLACES"];
               dr["NumericSigned"]=((DataRow)ht[columnName])["NUMERIC_SIGNED"];
               dr["NumericPercent"]=((DataRow)ht[columnName])["NUMERIC_PERCENT"];
               dr["NumericTotal"]=((DataRow)ht[columnName])["NUMERIC_TOTAL"];
               dr["NumericCommas"]=((DataRow)ht[columnName])["NUMERIC_COMMAS"];
               dr["NumericPrintZero"]=((DataRow)ht[columnName])["NUMERIC_PRINT_ZERO"];
               dr["NumericNonZero"]=((DataRow)ht[columnName])["NUMERIC_NON_ZERO"];
               dr["DateMonthYear"]=((DataRow)ht[columnName])["DATE_MONTH_YEAR"];
               dr["DateStamp"]=((DataRow)ht[columnName])["DATE_STAMP"];
               dr["TimeElapsed"]=((DataRow)ht[columnName])["TIME_ELAPSED"];
               dr["TimeStamp"]=((DataRow)ht[columnName])["TIME_STAMP"];
               dr["NumItems"]=((DataRow)ht[columnName])["NUM_ITEMS"];
               dr["InitialValue"]=((DataRow)ht[columnName])["INITIAL_VALUE"];
               dr["Bytes"]=((DataRow)ht[columnName])["BYTES"];
               dr["CustomField"]=((DataRow)ht[columnName])["CUSTOM_FIELD"];
               dr["Encrypted"]=((DataRow)ht[columnName])["ENCRYPTED"];
               dr["SortFlag"]=((DataRow)ht[columnName])["SORT_FLAG"];

               //get the rows of the alpha list associated with this field
               string fileId=((DataRow)ht[columnName])["FILE_ID"].ToString();
               string fieldId=((DataRow)ht[columnName])["FIELD_ID"].ToString();
               // Each matched field gets its own list table, so no two schema rows share a
               // DataSet.
               DataTable tempDT=new DataTable();
               tempDT.Columns.Add("FileId");
               tempDT.Columns.Add("FieldId");
               tempDT.Columns.Add("Id");
               tempDT.Columns.Add("Abbreviation");
               tempDT.Columns.Add("Description");

               DataRow[] drListItems=alphaTable.Select(string.Format("FILE_ID={0} and FIELD_ID={1}",fileId,fieldId));
               foreach (DataRow drListItem in drListItems) {
                  // Values are copied by position, so the alpha table's columns must come in the
                  // order FileId, FieldId, Id, Abbreviation, Description, and there must be no
                  // more than five. Extra values make Rows.Add throw ArgumentException. All five
                  // list columns are typed as string.
                  tempDT.Rows.Add(drListItem.ItemArray);
               }

               //put that list in a dataset and store it in the base table
               DataSet ds=new DataSet();
               ds.Tables.Add(tempDT);
               // A field with no alpha items still gets a DataSet with one empty table, so a
               // matched column's ListData is never DBNull.
               dr["ListData"]=ds;

            }

         }


      }

      #endregion

      #region Private Methods
      /// <summary>
      /// Returns the cached table for this connection string and name, or runs the query once and
      /// caches its first result table. The key is the raw ConnectionString plus the name, so two
      /// connection strings that differ only in spacing or order load separate copies.
      /// </summary>
      private DataTable GetTable(string name, string query) {
         string metaKey=this._connection.ConnectionString;
         metaKey+=name;

         DataTable dt=(DataTable) _metaDataTables[metaKey];
         if (dt==null) {
            tsDbCommand dc=this._connection.CreateCommand();
            dc.CommandText=query;
            dc.CommandType=System.Data.CommandType.Text;

            int recordsAffected=0;
            // Execute's result is cast to DataSet, and only its first table is kept.
            DataSet tempDS=(System.Data.DataSet) dc.Execute(out recordsAffected);
            dt=tempDS.Tables[0];
            _metaDataTables.Add(metaKey,dt);
         }

         return dt;
      }
      /// <summary>
      /// Maps a source table name to its dictionary file id. The first three characters and the
      /// text between the first two underscores are recombined as database.prefix, uppercased, and
      /// matched against file names. For abc_data_x the underscores sit at 3 and 8, the database
      /// part is data, and the result is DATA.ABC.
      /// </summary>
      private int GetFileId(string tablename) {
         string metaKey=this._connection.ConnectionString;
         metaKey+="_fileTable";

         DataTable fileTable=(DataTable) _metaDataTables[metaKey];
         // The file table is cached under its own key, in the same static cache GetTable uses.
         if (fileTable==null) {
            tsDbCommand dc=this._connection.CreateCommand();
            dc.CommandText="select * from DATA_DCT_FILE_DEFS";
            dc.CommandType=System.Data.CommandType.Text;

            int recordsAffected=0;
            DataSet tempDS=(System.Data.DataSet) dc.Execute(out recordsAffected);
            fileTable=tempDS.Tables[0];
            _metaDataTables.Add(metaKey,fileTable);
         }

         //strip out db name and table type
         string tableFileName=tablename.Substring(0,3);

         int underscoreIndex=tablename.IndexOf("_");
         // With no second underscore this index is -1, the length passed to Substring is negative,
         // and ArgumentOutOfRangeException is thrown. A name shorter than three characters fails
         // earlier in the same way.
         int secondUnderscoreIndex=tablename.IndexOf("_",underscoreIndex+1);

         string databaseName=tablename.Substring(underscoreIndex+1,secondUnderscoreIndex-(underscoreIndex+1));

         tableFileName=string.Format("{0}.{1}",databaseName,tableFileName).ToUpper();

         int fileId=GetFileId(fileTable,tableFileName);
         return fileId;
      }

      /// <summary>
      /// Scans the file rows in order and returns the first whose FILENAME equals the computed
      /// name, after dropping any path up to the last backslash and uppercasing; dir\data.abc
      /// matches DATA.ABC. A name with no backslash is compared whole, because LastIndexOf returns
      /// -1.
      /// </summary>
      private static int GetFileId(DataTable fileTable, string fileName) {
         int fileId=-1;

         foreach (DataRow dr in fileTable.Rows) {
            // A DBNull FILENAME fails this cast with InvalidCastException.
            string strFileName=(string)dr["FILENAME"];
            strFileName=strFileName.Substring(strFileName.LastIndexOf(@"\")+1);
            strFileName=strFileName.ToUpper();
            if (strFileName==fileName) {
               // FILE_ID must be boxed as int for this unboxing cast to succeed.
               fileId=(int)dr["FILE_ID"];
               break;
            }
         }

         // -1 marks no match, and no match ends the schema lookup with a plain Exception rather
         // than tsDataReaderException.
         if (fileId==-1) {
            throw new Exception("Unable to retrieve metadata from the database.");
         }

         return fileId;
      }

      #endregion

   }
}
