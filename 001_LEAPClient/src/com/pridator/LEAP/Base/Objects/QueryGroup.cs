/*
 * Holds a query group's name and a logic number as a plain data object; clone gives a separate
 * copy.
 */
namespace com.pridator.LEAP.Base.Objects
{
    public class QueryGroup
    {
        private string _name;
        private int _logic;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        public int logic
        {
            get { return _logic; }
            set { _logic = value; }
        }

        /// <summary>
        /// The empty constructor leaves name null and logic 0.
        /// </summary>
        public QueryGroup()
        {
        }

        public QueryGroup(string name, int logic)
        {
            this.name = name;
            this.logic = logic;
        }

        public string getName()
        {
            return name;
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public int getLogic()
        {
            return logic;
        }

        public void setLogic(int logic)
        {
            this.logic = logic;
        }

        /// <summary>
        /// Both fields are copied into a new instance; name is an immutable string, so the two
        /// objects can then be changed separately.
        /// </summary>
        public QueryGroup clone()
        {
            QueryGroup group = new QueryGroup(name, logic);
            return group;
        }
    }
}
