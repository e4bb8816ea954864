/*
 * Holds a page of query results as rows of strings, together with column metadata, paging numbers
 * and extra key and code arrays. Columns can be reached by position or by name: IndexOfMetaData
 * turns a name into a position by comparing trimmed, lower-cased names against metaData, and the
 * cell getters and setters then index result with it. Each property also has Java-style get and
 * set methods that go through it.
 */
using System;
namespace com.pridator.LEAP.Base.Objects
{
    public class ResultSet
    {
        /// <summary>
        /// The paging counters all start at 0.
        /// </summary>
        private int _Size = 0;
        private int _Count = 0;
        private int _BeginNum = 0;
        private int _EndNum = 0;
        /// <summary>
        /// Rows of cells; each inner array is one row, in the column order of metaData.
        /// </summary>
        private string[][] _Result;
        private int _pageNum = 0;
        private int _pageCount = 0;
        private string _ResultSetName;
        private ResultSetMetaData[] _MetaData;
        private string[] _ExtendProperty;
        /// <summary>
        /// 主键集合
        /// </summary>
        private string[] _pks;

        private string[] _codeTypes;

        private string[][] _codeValues;

        private string _propetry;
        /// <summary>
        /// 返回查询的数量
        /// </summary>
        public int size
        {
            get { return _Size; }
            set { _Size = value; }
        }
        /// <summary>
        /// 返回记录总数量
        /// </summary>
        public int count
        {
            get { return _Count; }
            set { _Count = value; }
        }
        /// <summary>
        /// 返回所查询记录的开始序号
        /// </summary>
        public int beginNum
        {
            get { return _BeginNum; }
            set { _BeginNum = value; }
        }
        /// <summary>
        /// 返回结果集中所查询的记录的最后序号
        /// </summary>
        public int endNum
        {
            get { return _EndNum; }
            set { _EndNum = value; }
        }
        /// <summary>
        /// 返回查询的结果数据
        /// </summary>
        public string[][] result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        /// <summary>
        /// 页码
        /// </summary>
        public int pageNum
        {
            get { return _pageNum; }
            set { _pageNum = value; }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        public int pageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; }
        }
        /// <summary>
        /// 获取结果集名
        /// </summary>
        public string resultSetName
        {
            get { return _ResultSetName; }
            set { _ResultSetName = value; }
        }
        /// <summary>
        /// 获取元数据对象数组
        /// </summary>
        public ResultSetMetaData[] metaData
        {
            get { return _MetaData; }
            set { _MetaData = value; }
        }
        /// <summary>
        /// 获取扩展属性
        /// </summary>
        public string[] extendProperty
        {
            get { return _ExtendProperty; }
            set { _ExtendProperty = value; }
        }

        public string[] pks
        {
            get { return _pks; }
            set { _pks = value; }
        }

        public string[] codeTypes
        {
            get { return _codeTypes; }
            set { _codeTypes = value; }
        }

        public string[][] codeValues
        {
            get { return _codeValues; }
            set { _codeValues = value; }
        }

        public string propetry
        {
            get { return _propetry; }
            set { _propetry = value; }
        }

        public string[][] getCodeValues()
        {
            return codeValues;
        }

        public void setCodeValues(string[][] codeValues)
        {
            this.codeValues = codeValues;
        }

        public string[] getCodeTypes()
        {
            return codeTypes;
        }

        public void setCodeTypes(string[] codeTypes)
        {
            this.codeTypes = codeTypes;
        }

        public string[] getPks()
        {
            return pks;
        }

        public void setPks(string[] pks)
        {
            this.pks = pks;
        }

        public string[] GetRow(int index)
        {
            // With no rows, or an index at or past the row count, the result is null.
            if (result != null && result.Length > 0 && result.Length > index)
            {
                return result[index];
            }
            return null;
        }

        public string GetCell(int rowIndex, int cellIndex)
        {
            // A missing row, or a row without cellIndex, gives null: for the row {"a","b"},
            // cellIndex 2 gives null.
            string[] row = GetRow(rowIndex);
            if (row == null) return null;
            if (row != null && row.Length > cellIndex)
            {
                return row[cellIndex];
            }
            return null;
        }

        public string GetCell(int rowIndex, int cellIndex, string defaultValue)
        {
            // Unlike the two-argument form, a stored null cell is also replaced by defaultValue.
            string[] row = GetRow(rowIndex);
            if (row == null) return defaultValue;
            if (row != null && row.Length > cellIndex)
            {
                string cell = row[cellIndex];
                if (cell != null) return cell;
            }
            return defaultValue;
        }

        public ResultSetMetaData getMetaData(string md)
        {
            // Matches the name as IndexOfMetaData does and gives null when no column matches.
            int? index = IndexOfMetaData(md);
            if (index == null || index == -1)
            {
                return null;
            }
            return metaData[index.Value];
        }

        public string GetCellValue(int rowIndex, int cellIndex)
        {
            return GetCell(rowIndex, cellIndex);
        }

        public string GetCellValue(int rowIndex, string metadataName)
        {
            // The name is turned into a position first, so an unknown name gives null instead of a
            // cell lookup.
            int? index = IndexOfMetaData(metadataName);
            if (index == null || index == -1)
            {
                return null;
            }
            return GetCellValue(rowIndex, index.Value);
        }

        /// <summary>
        /// Returns the position of the first column whose trimmed, lower-cased name equals the
        /// trimmed, lower-cased argument, so " ID " matches a column named "id". No metadata, a
        /// null or blank name, or no match gives -1, and duplicate names resolve to the first.
        /// </summary>
        public int? IndexOfMetaData(string metadataName)
        {
            if (metaData == null || metaData.Length == 0 || metadataName == null || metadataName.Trim().Equals(""))
            {
                return -1;
            }
            for (int i = 0; i < metaData.Length; i++)
            {
                ResultSetMetaData md = metaData[i];
                if (md.getName().Trim().ToLower().Equals(metadataName.Trim().ToLower()))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sets one column to value in every row, finding the column by name; nothing changes when
        /// there are no rows or the name is unknown.
        /// </summary>
        public void setCellsValue(string metadataName, string value)
        {
            if (result == null || result.Length <= 0)
            {
                return;
            }
            int? o = IndexOfMetaData(metadataName);
            if (o == null || o == -1) return;
            for (int i = 0; i < result.Length; i++)
            {
                result[i][o.Value] = value;
            }
        }

        /// <summary>
        /// The position is checked against the metadata count, not against each row's length.
        /// </summary>
        public void setCellsValue(int cellIndex, string value)
        {
            if (result == null || result.Length <= 0 || metaData == null || metaData.Length <= 0 || metaData.Length <= cellIndex)
            {
                return;
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i][cellIndex] = value;
            }
        }

        /// <summary>
        /// 更改结果集的值
        /// </summary>
        /// <param name="rowIndex"> 行号 </param>
        /// <param name="cellIndex"> 列号 </param>
        /// <param name="value"> 值 </param>
        public void setCellValue(int rowIndex, int cellIndex, string value)
        {
            // No bounds or null checks: both indexes must already be valid for result.
            result[rowIndex][cellIndex] = value;
        }

        public int getSize()
        {
            return size;
        }

        public void setSize(int size)
        {
            this.size = size;
        }

        public int getCount()
        {
            return count;
        }

        public void setCount(int count)
        {
            this.count = count;
        }

        public int getBeginNum()
        {
            return beginNum;
        }

        public void setBeginNum(int beginNum)
        {
            this.beginNum = beginNum;
        }

        public int getEndNum()
        {
            return endNum;
        }

        public void setEndNum(int endNum)
        {
            this.endNum = endNum;
        }

        public string[][] getResult()
        {
            return result;
        }

        public void setResult(string[][] result)
        {
            this.result = result;
        }

        public string getResultSetName()
        {
            return resultSetName;
        }

        public void setResultSetName(string resultSetName)
        {
            this.resultSetName = resultSetName;
        }

        public ResultSetMetaData[] getMetaData()
        {
            return metaData;
        }

        public void setMetaData(ResultSetMetaData[] metaData)
        {
            this.metaData = metaData;
        }

        public string[] getExtendProperty()
        {
            return extendProperty;
        }

        public void setExtendProperty(string[] extendProperty)
        {
            this.extendProperty = extendProperty;
        }

        public int getPageNum()
        {
            return pageNum;
        }

        public void setPageNum(int pageNum)
        {
            this.pageNum = pageNum;
        }

        public int getPageCount()
        {
            return pageCount;
        }

        public void setPageCount(int pageCount)
        {
            this.pageCount = pageCount;
        }

        /// <summary>
        /// A null result set, null rows or zero rows count as empty; metadata is not considered.
        /// </summary>
        public static bool isEmpty(ResultSet res)
        {
            if ((res == null) || (res.getResult() == null) || (res.getResult().Length == 0))
                return true;
            return false;
        }

        public string getPropetry()
        {
            return propetry;
        }

        public void setPropetry(string propetry)
        {
            this.propetry = propetry;
        }
    }
}
