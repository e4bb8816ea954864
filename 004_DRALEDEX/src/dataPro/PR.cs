/*
 * Generic result holder that pairs a value of type T with a success flag, false until set, and a
 * message string; it has no logic of its own.
 */
namespace DRALEDEX.dataPro
{
    public class PR<T>
    {
        private bool _successflag=false;
        private T _result;
        private string _msg;

        public T Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public bool Successflag
        {
            get { return _successflag; }
            set { _successflag = value; }
        }

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }
}
