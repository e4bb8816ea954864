/*
 * Holds a parameter's name and code as a plain data object.
 */
namespace com.pridator.LEAP.Base.Objects
{
    public class ParameterCodeType
    {
        private string _name;
        private string _code;

        /**
         * 参数名称 如标志名identity
         */
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        /**
         * 参数类型 如standardfield
         */
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// The get and set methods go through the properties, so both styles read and write the
        /// same fields.
        /// </summary>
        public string getName()
        {
            return name;
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public string getCode()
        {
            return code;
        }

        public void setCode(string code)
        {
            this.code = code;
        }
    }
}
