/*
 * Holds one search condition: a parameter name, its value and an optional maxvalue, a flag code
 * choosing the comparison, a value type code, a SQL type code, a group name and a skipExpression
 * switch. Each piece can be reached both through a property and through get/set methods, and both
 * read and write the same backing field. setFlag is the only setter that changes its input,
 * turning null or 0 into 12. clone copies name, value, flag, type, group and sqlType, but not
 * maxvalue or skipExpression.
 */
using System;

namespace com.pridator.LEAP.Base.Objects
{
	public class QueryParameter
	{
		public QueryParameter()
		{
		}
		
		public QueryParameter(String name, String value)
		{
			this.name = name;
			this.value = value;
		}
		
		/// <summary>
		/// Here and in the four-argument constructor the flag is stored as given rather than passed
		/// through setFlag, so a flag of 0 or null stays 0 or null.
		/// </summary>
		public QueryParameter(String name, String value, int? flag)
		{
			this.name = name;
			this.value = value;
			this.flag = flag;
		}
		
		public QueryParameter(String name, String value, int? flag, int? type)
		{
			this.name = name;
			this.value = value;
			this.flag = flag;
			this.type = type;
		}
		
		private int? _type = null;
		private int? _sqlType = null;
		private bool _skipExpression = false;
		

        public int? getFlag()
        {
            return flag;
        }

        /// <summary>
        /// Maps null and 0 to 12 and keeps any other value as it is: setFlag(null) and setFlag(0)
        /// both leave flag at 12, and setFlag(4) leaves 4. The flag property setter and the
        /// constructors do not apply this mapping.
        /// </summary>
        public void setFlag(int? flag)
        {
            if (flag != null)
            {
                this.flag = flag;
            }
            if (flag == null || flag == 0)
                this.flag = 12;
        }

        public int? getSqlType()
        {
            return sqlType;
        }

        public void setSqlType(int? sqlType)
        {
            this.sqlType = sqlType;
        }
		
		
		
		
		
		private String _name;
		private String _value;
		/// <summary>
		/// Paired with value as an upper bound. Inside this class it is only read and written
		/// through its accessors.
		/// </summary>
		private String _maxvalue;
		
		/**
		* 0-等于查询(全模糊查询)<br>
		* 1-开始等于查询<br>
		* 2-开始模糊<br>
		* 3-不等号查询<br>
		* 4-大于 <br>
		* 5-大于等于 <br>
		* 6-小于<br>
		* 7-小于等于 <br>
		* 8-IN 查询 <br>
		* 9-NOT IN 查询
		*/
		private int? _flag = null;
		
		private String _group;
		
		/**
		 * 获取参数名
		 * 
		 * @return String
		 */
		public String name
		{
			get { return _name; }
			set { _name = value; }
		}
		
		/**
		 * 获取值
		 * 
		 * @return String
		 */
		public String value
		{
			get { return _value; }
			set { _value = value; }
		}
		
		/**
		* 获取 maxvalue
		* @return String
		*/
		public String maxvalue
		{
			get { return _maxvalue; }
			set { _maxvalue = value; }
		}
		
		/**
		* <p>
		* 0-等于查询(全模糊查询)<br>
		* 1-开始等于查询<br>
		* 2-开始模糊<br>
		* 3-不等号查询<br>
		* 4-大于 <br>
		* 5-大于等于 <br>
		* 6-小于<br>
		* 7-小于等于 <br>
		* 8-IN 查询 <br>
		* 9-NOT IN 查询
		* </p>
		*
		* @return int
		*/
		public int? flag
		{
			get { return _flag; }
			set { _flag = value; }
		}
		
		/// <summary>
        /// （见ParameterCodeType.cs中枚举类型定义）
        /// type：0=String 1=Int 2=Float 3=Double 4=Decimal 5=Boolean 6=Date 
		/// </summary>
		public int? type
		{
			get { return _type; }
			set { _type = value; }
		}
		
		public String group
		{
			get { return _group; }
			set { _group = value; }
		}
		
		public int? sqlType
		{
			get { return _sqlType; }
			set { _sqlType = value; }
		}
		
		public bool skipExpression
		{
			get { return _skipExpression; }
			set { _skipExpression = value; }
		}
		
	    public bool getSkipExpression()
	    {
	        return skipExpression;
	    }
	
	    public void setSkipExpression(bool skipExpression)
	    {
	        this.skipExpression = skipExpression;
	    }
	    
        public String getGroup()
        {
	        return group;
	    }
	
	    public void setGroup(String group)
	    {
	        this.group = group;
	    }

        public int? getType()
        {
			return type;
        }

        public void setType(int? type)
        {
			this.type = type;
        }
		
		
        public String getName()
        {
            return name;
        }
		
        public void setName(String name)
        {
            this.name = name;
        }

        public String getValue()
        {
            return value;
        }

        public void setValue(String value)
        {
            this.value = value;
        }
	
	    /// <summary>
	    /// Builds the copy with the four-argument constructor, so flag is copied unchanged, and
	    /// then copies group and sqlType. The copy keeps maxvalue null and skipExpression false
	    /// whatever the source holds.
	    /// </summary>
	    public QueryParameter clone()
	    {
	        QueryParameter ret = new QueryParameter(name, value, flag, type);
	        ret.setGroup(group);
	        ret.setSqlType(sqlType);
	        return ret;
	    }
	
	    public String getMaxvalue()
	    {
	        return maxvalue;
	    }
	
	    public void setMaxvalue(String maxvalue)
	    {
	        this.maxvalue = maxvalue;
	    }
	}
}
