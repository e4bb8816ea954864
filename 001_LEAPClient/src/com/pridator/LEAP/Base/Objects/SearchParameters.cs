/*
 * Collects everything one search request carries: the selected fields, the sort order, paging
 * numbers, query conditions as QueryParameter entries, named condition groups, primary keys, and
 * switches about code values, record counting, metadata, distinct and gis. Fields, conditions and
 * groups are kept in plain arrays. Each add call replaces the array with a copy one slot longer,
 * so every add costs a full copy and entries keep their insertion order. Most add and set methods
 * lowercase and trim the names they store, and the lookups getParameter, getFieldIndex and
 * getGroup depend on that form to find a match. Values of any type are turned into strings by
 * toString before they become parameters.
 */
using System;

namespace com.pridator.LEAP.Base.Objects
{
	public class SearchParameters
		
	{
		public SearchParameters()
		{
		}
		
		/// <summary>
		/// Lowercases and trims a non-null name. setName only trims, so " Orders " becomes "orders"
		/// here but "Orders" through setName.
		/// </summary>
		public SearchParameters(String name)
		{
			if (name != null)
                this.name = name.ToLower().Trim();
            else
                this.name = name;
		}
		
		/// <summary>
		/// -1 marks paging as unset, and getPageSize also returns -1 when pageSize has been set to
		/// null.
		/// </summary>
		private int? _pageNum = -1;// 设置分页第几页
		private int? _pageSize = -1;// 设置分页每页大小
		private int? _pageCount = -1;// 记录分页的总页数
		
		private String _name;// 所需查询字段 string(1000), PACI.DEPTID, PACI.MEDICALRECORDID ...
		
		private String _order; // 排序字段 string(200) MODIFYDATE desc ...
		
		private bool _fillCodeValue = false;//是否填充Code字段的后缀"EX"名称的字段值,例如：MEDICALRECORDIDEX
		
		private bool _fillCNMetaData = false;//是否加载中文化后台数据v2_s_item的数据到变化工具类。
		
		private bool _returnCodeValue = false;//是否返回Code类型的链表和字典数据
		
		//Title:是否查询记录总数
		private bool _toCount = true;
		
		//Title:[标识-得到GetCodeValue]
		private bool _getCodeValue = false;
		
		//Title:[标识-参数名]
		private String _name2;
		
		//Title:标识-扩展查询
		private String[] _extend;
		
		//Title:标识-参数数组
		private QueryParameter[] _parameters;
		
		//Title:标识-查询字段
		private String[] _fields;//SQL中查询显示的字段
		
		public int? pageNum
		{
			get { return _pageNum; }
			set { _pageNum = value; }
		}
		
		public int? pageSize
		{
			get { return _pageSize; }
			set { _pageSize = value; }
		}
		
		public int? pageCount
		{
			get { return _pageCount; }
			set { _pageCount = value; }
		}
		
		public String name
		{
			get { return _name; }
			set { _name = value; }
		}
		
		public String order
		{
			get { return _order; }
			set { _order = value; }
		}
		
		public String name2
		{
			get { return _name2; }
			set { _name2 = value; }
		}
		
		public String[] extend
		{
			get { return _extend; }
			set { _extend = value; }
		}
		
		public QueryParameter[] parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}
		
		public String[] fields
		{
			get { return _fields; }
			set { _fields = value; }
		}
		
		public bool fillCodeValue
		{
			get { return _fillCodeValue; }
			set { _fillCodeValue = value; }
		}
		
		public bool fillCNMetaData
		{
			get { return _fillCNMetaData; }
			set { _fillCNMetaData = value; }
		}
		
		public bool returnCodeValue
		{
			get { return _returnCodeValue; }
			set { _returnCodeValue = value; }
		}
		
		public bool toCount
		{
			get { return _toCount; }
			set { _toCount = value; }
		}
		
		public bool getCodeValue
		{
			get { return _getCodeValue; }
			set { _getCodeValue = value; }
		}
		
		//Title:标识表达式
		private String _extendQuery;
		
		public String extendQuery
		{
			get { return _extendQuery; }
			set { _extendQuery = value; }
		}
		
		//Title:标识-组
		private QueryGroup[] _groups;
		public QueryGroup[] groups
		{
			get { return _groups; }
			set { _groups = value; }
		}
		
		//Title:标识-主键
		private String[] _pks;
		
		public String[] pks
		{
			get { return _pks; }
			set { _pks = value; }
		}

        public QueryGroup[] getGroups()
        {
			return groups;
        }
		
		/**
		* 根据名称获取Group
		*
		* @param name
		* @return
		*/
		public QueryGroup getGroup(String name)
		{
			// Compares names exactly and case-sensitively, while setGroupLogic stores names
			// lowercased and trimmed. Callers must therefore pass a name in that form. The first
			// group that matches wins, and null comes back when groups is null or no group
			// matches.
			if (groups != null)
			{
				for (int i = 0; i < groups.Length; i++)
				{
					QueryGroup g = groups[i];
					if (g.getName().Equals(name))
						return g;
				}
			}
			return null;
		}
		
		/**
		* 获取Group Logic
		*
		* @param name
		* @return
		*/
		public int? getGroupLogic(String name)
		{
			// Returns null both when no group has this name and when the group itself reports no
			// logic.
			QueryGroup g = getGroup(name);
			if (g != null)
			{
				return g.getLogic();
			}
			else{
				return null;
			}
		}
		
		/**
		* @param groups
		* the groups to set
		*/
		public void setGroups(QueryGroup[] groups)
		{
			this.groups = groups;
		}
		//是否查询记录总数
		public bool getToCount()
		{
			return toCount;
		}
		//是否查询记录总数
		public void setToCount(bool toCount)
		{
			this.toCount = toCount;
		}
		
		public bool isFillCNMetaData()
		{
			return fillCNMetaData;
		}
		
		public void setFillCNMetaData(bool fillCNMetaData)
		{
			this.fillCNMetaData = fillCNMetaData;
		}
		
		
		public String getExtendQuery()
		{
			return extendQuery;
		}
		public void setExtendQuery(String extendQuery)
		{
			this.extendQuery = extendQuery;
		}
		
		
		public void addFields(String fieldName)
		{
			addField(fieldName);
		}
		
		/// <summary>
		/// fieldName must not be null because it is lowercased first. Each call copies the existing
		/// array into a new one that is one element longer and puts the new field last, so three
		/// calls give a three-element array in call order.
		/// </summary>
		public void addField(String fieldName)
		{
			fieldName = fieldName.ToLower().Trim();
			if (fields == null)
			{
				fields = new String[1];
				fields[0] = fieldName;
			}
			else
			{
				String[] temp = new String[fields.Length + 1];
				for (int i = 0; i < fields.Length; i++)
				{
					temp[i] = fields[i];
				}
				temp[temp.Length - 1] = fieldName;
				fields = temp;
			}
		}
		
		//Title:获取-查询字段
		public String[] getFields()
		{
			return fields;
		}
		
		/// <summary>
		/// Uses an exact, case-sensitive match, so it finds fields added through addField only when
		/// given the lowercased, trimmed form: after addField(" DeptId ") this returns 0 for
		/// "deptid" and -1 for "DeptId". It returns -1 when name or fields is null.
		/// </summary>
		public int getFieldIndex(String name)
		{
			if (name == null || fields == null)
				return -1;
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].Equals(name))
					return i;
			}
			return -1;
		}

        //Title:设置-查询字段
        public void setFields(String[] fields)
        {
			this.fields = fields;
        }
		
		
		//是否填充Code字段的后缀"EX"名称的字段值,例如：MEDICALRECORDIDEX
		public bool isFillCodeValue()
		{
			return fillCodeValue;
		}
		//是否填充Code字段的后缀"EX"名称的字段值,例如：MEDICALRECORDIDEX
		public void setFillCodeValue(bool fillCodeValue)
		{
			this.fillCodeValue = fillCodeValue;
		}
		
		//添加所需的参数
        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public QueryParameter addParameter(String name, Object value)
        {
            // Uses flag 11 and type 0, which the type table lists as String.
            return addParameter(name, toString(value), 11, 0);
        }
		
		private static void checkParameterName(String name)
		{
			if (name.IndexOf("--") > -1 || name.IndexOf("/*") > - 1 || name.IndexOf("//") > -1)
				throw (new Exception("SearchParameter's parameter name is not support [" + name + "]"));
		}
		
        /// <summary>
        /// A null par returns null and adds nothing. Unlike the name-based overloads, the name is
        /// stored as given, not lowercased; getParameter still finds it because it lowercases
        /// stored names before comparing.
        /// </summary>
        public QueryParameter addParameter(QueryParameter par)
        {
            if (par == null)
                return null;
            checkParameterName(par.getName());
            if (parameters == null)
            {
                parameters = new QueryParameter[1];
                parameters[0] = par;
                return parameters[0];
            }
            else
            {
                QueryParameter[] temp = new QueryParameter[parameters.Length + 1];
                for (int i = 0; i < parameters.Length; i++)
                {
                    temp[i] = parameters[i];
                }
                temp[temp.Length - 1] = par;
                parameters = temp;
                return parameters[temp.Length - 1];
            }
        }
		
        /// <summary>
        /// 参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="_value"></param>
        /// <param name="flag">0-等于查询(全模糊查询),1-开始等于查询,2-开始模糊,3-不等于,4-大于,5-大于等于,6-小于,7-小于等于,8-in,9-not in</param>
        /// <param name="type">（见ParameterCodeType.cs中枚举类型定义）type：0=String 1=Int 2=Float 3=Double 4=Decimal 5=Boolean 6=Date </param>
        /// <returns></returns>
        public QueryParameter addParameter(String name, Object _value, int? flag, int type)
        {
            // A null name adds nothing and returns null, before the name check can throw.
            if (name == null)
                return null;
            // The name is checked before it is trimmed and lowercased, and the same new
            // QueryParameter is both appended and returned, so changes the caller makes to it show
            // up in parameters.
            checkParameterName(name);
            name = name.ToLower().Trim();
            String value = toString(_value);
            if (parameters == null)
            {
                parameters = new QueryParameter[1];
                parameters[0] = new QueryParameter(name, value, flag, type);
                return parameters[0];
            }
            else
            {
                QueryParameter[] temp = new QueryParameter[parameters.Length + 1];
                for (int i = 0; i < parameters.Length; i++)
                {
                    temp[i] = parameters[i];
                }
                temp[temp.Length - 1] = new QueryParameter(name, value, flag, type);
                parameters = temp;
                return parameters[temp.Length - 1];
            }
        }
		
		
		/**
		* Group
		*
		* @param name
		*/
		public void setGroupLogic(String name)
		{
			setGroupLogic(name, null);
		}
		
		/**
		* Group
		*
		* @param name
		* @param logic
		*/
		public void setGroupLogic(String name, int? logic)
		{
			// A null name leaves groups unchanged.
			if (name == null)
				return;
			name = name.ToLower().Trim();
			// Any logic other than 2, including null, becomes 1: 0 gives 1, 2 stays 2, and 3 gives
			// 1.
			if (logic == null)
				logic = 1;
			if (logic != 2)
				logic = 1;
			
			// A null array becomes empty so the append below can copy it.
			if (groups == null)
			{
				groups = new QueryGroup[0];
			}
			
			// When a group with this name already exists the method returns early, so its earlier
			// logic is kept even if a different logic is passed now.
			if (groups.Length != 0)
			{
				int leg = groups.Length;
				for (int i = 0; i < leg; i++)
				{
					// == on strings compares their values, so a name already present is not added again.
					if ((groups[i].getName() == name))
					{
						return ;
					}
				}
			}
			// Appends the new group by copying the array into one that is one element longer.
			QueryGroup tempg = new QueryGroup(name, (int) logic);
			QueryGroup[] tempgs = new QueryGroup[groups.Length + 1];
			System.Array.Copy(groups, tempgs, groups.Length);
			tempgs[tempgs.Length - 1] = tempg;
			groups = tempgs;
		}
		
		public String getName()
		{
			return name;
		}
		/// <summary>
		/// Only trims, unlike the constructor, which also lowercases.
		/// </summary>
		public void setName(String name)
		{
			if (name != null)
				this.name = name.Trim();
			else
				this.name = name;
		}
		
		public void setPks(String[] pks)
		{
			this.pks = pks;
		}

        public String[] getPks()
        {
			return pks;
        }

        public String getOrder()
        {
			return order;
        }

        /// <summary>
        /// Lowercases and trims the whole clause, so "MODIFYDATE DESC" is stored as "modifydate
        /// desc".
        /// </summary>
        public void setOrder(String order)
        {
			if (order != null)
			{
				this.order = order.ToLower().Trim();
			}
            else
				this.order = null;
        }

        public String[] getExtend()
        {
			return extend;
        }

        public void setExtend(String[] extend)
        {
			this.extend = extend;
        }

        public QueryParameter[] getParameters()
        {
            return parameters;
        }
		
		/**
		* 根据参数名获取参数
		*
		* @param name
		* @return
		*/
		public QueryParameter getParameter(String name)
		{
			// Both sides are lowercased before they are compared, but only the query name is
			// trimmed. A stored "Age" therefore matches " AGE ", while a stored " age" matches
			// nothing. The first match wins.
			if (name == null)
				return null;
			if (parameters == null)
			{
				return null;
			}
			else
			{
				name = name.ToLower().Trim();
				for (int i = 0; i < parameters.Length; i++)
				{
					if (parameters[i].getName() != null && parameters[i].getName().ToLower().Equals(name))
					{
						return parameters[i];
					}
				}
				return null;
			}
		}

        public void setParameters(QueryParameter[] parameters)
        {
			this.parameters = parameters;
        }

        public int? getPageNum()
        {
			return pageNum;
        }

        public void setPageNum(int? pageNum)
        {
			this.pageNum = pageNum;
        }

        public int? getPageSize()
        {
			// Returns -1 instead of null, so callers always get a number.
			if (pageSize == null)
				return -1;
			else
				return pageSize;
        }

        public void setPageSize(int? pageSize)
        {
			this.pageSize = pageSize;
        }

        public int? getPageCount()
        {
			return pageCount;
        }

        public void setPageCount(int? pageCount)
        {
			this.pageCount = pageCount;
        }
		
		public bool isReturnCodeValue()
		{
			return returnCodeValue;
		}
	
		public void setReturnCodeValue(bool returnCodeValue)
		{
			this.returnCodeValue = returnCodeValue;
		}
	
		public bool getGetCodeValue()
		{
			return getCodeValue;
		}
	
		public void setGetCodeValue(bool getCodeValue)
		{
			this.getCodeValue = getCodeValue;
		}
		
		public String getName2()
		{
			return name2;
		}
		
		public void setName2(String name2)
		{
			this.name2 = name2;
		}
		private int? _cloudAppID = null;

		public int? cloudAppID
		{
			get { return _cloudAppID; }
			set { _cloudAppID = value; }
		}

        public int? getCloudAppID()
        {
			return cloudAppID;
        }

        public void setCloudAppID(int? cloudAppID)
        {
			this.cloudAppID = cloudAppID;
        }

        private bool _distinct = false;

		public bool distinct
		{
			get { return _distinct; }
			set { _distinct = value; }
		}

        public bool getDistinct()
        {
			return distinct;
        }

        public void setDistinct(bool distinct)
        {
			this.distinct = distinct;
        }
		
        public QueryParameter addParameter(String name, Object value, int? flag)
        {
            // Uses type 0 (String). The value is already a string by the time the four-argument
            // overload converts it again, so it passes through unchanged.
            return addParameter(name, toString(value), flag, 0);
        }
		
		/// <summary>
		/// A null value gives null. A DateTime is formatted as "yyyy-MM-dd HH:mm:ss.fff", a 24-hour
		/// clock with milliseconds. Any other type uses its own ToString.
		/// </summary>
		protected static String toString(Object value)
		{
			String str = null;
			if (value != null)
			{
				Type type = value.GetType();
                if (type == typeof(DateTime))
                {
                    str = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
				else
					str = value.ToString();
			}
			return str;
		}
		
		private ParameterCodeType[] _codetypes = null;
		
		public ParameterCodeType[] codetypes
		{
			get { return _codetypes; }
			set { _codetypes = value; }
		}
		
		public ParameterCodeType[] getcodetypes()
		{
			return codetypes;
		}
		
		public void setcodetypes(ParameterCodeType[] codetypes)
		{
			this.codetypes = codetypes;
		}
		
		private bool _isgis = false;
		
		public bool isgis
		{
			get { return _isgis; }
			set { _isgis = value; }
		}
		
		public bool getisgis()
		{
			return isgis;
		}
		
		public void setisgis(bool isGis)
		{
			isgis = isGis;
		}
	}
}
