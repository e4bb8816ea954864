/*
 * Describes one result column by a name, a numeric type and a second name kept in cnName;
 * ResultSet matches columns by name.
 */
namespace com.pridator.LEAP.Base.Objects
{
    public class ResultSetMetaData
    {
        private string _Name;
        /// <summary>
        /// Stays 0 when a constructor without a type is used.
        /// </summary>
        private int _Type;
        private string _cnName;
        /// <summary>
        /// 获取数据项名
        /// </summary>
        public string name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// 获取数据项类型
        /// </summary>
        public int type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        /// <summary>
        /// 获取数据项中文名
        /// </summary>
        public string cnName
        {
            get { return _cnName; }
            set { _cnName = value; }
        }

        /// <summary>
        /// Each constructor sets only the fields it takes; the others stay null or 0.
        /// </summary>
        public ResultSetMetaData()
        {

        }

        public ResultSetMetaData(string name)
        {
            this.name = name;
        }

        public ResultSetMetaData(string name, string cnName)
        {
            this.name = name;
            this.cnName = cnName;
        }

        public ResultSetMetaData(string name, int type, string cnName)
        {
            this.name = name;
            this.type = type;
            this.cnName = cnName;
        }

        public string getCnName()
        {
            return cnName;
        }

        public void setCnName(string cnName)
        {
            this.cnName = cnName;
        }
        /// <summary>
        /// 	数据项名称
        /// </summary>
        public string getName()
        {
            // ResultSet.IndexOfMetaData calls Trim on this value, so a column searched by name
            // needs a non-null name.
            return name;
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public int getType()
        {
            return type;
        }

        public void setType(int type)
        {
            this.type = type;
        }
    }
}
