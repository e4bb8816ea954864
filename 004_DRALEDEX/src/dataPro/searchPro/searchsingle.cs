/*
 * Ranks entries of the shared friend list against a keyword and publishes at most five best hits.
 * search() walks the index slice from Start up to End and, when filtering, keeps only users whose
 * Jid is a key of Filters. It scores the keyword through MatchData against each name, its full
 * pinyin and its pinyin initials, and keeps the best of the three. Pinyin missing on a user is
 * built with GetPinyin and GetFirstPinyin and written back onto that user object. Positive scores
 * are collected by Jid or Id, sorted descending and cut to five into Overdata, and then
 * onsearchover fires.
 */
using DRALEDEX;
using DRALEDEX.imbo;
using Microsoft.International.Converters.PinYinConverter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Documents;


namespace DRALEDEX.dataPro.searchPro
{
    public class searchsingle
    {
        /// <summary>
        /// Raised at the end of every search() call, including one stopped early through Isstop or
        /// one that found nothing, so handlers read Overdata then.
        /// </summary>
        public delegate void searchover();
        public event searchover onsearchover;
        /// <summary>
        /// Turned on only by the three-argument constructor; assigning Filters afterwards does not
        /// enable filtering.
        /// </summary>
        bool _searchfilter = false;

        /// <summary>
        /// Start is inclusive and End exclusive; End is also clipped to the friend list count, so
        /// Start &gt;= End scans nothing.
        /// </summary>
        int _start = 0;

        public int Start
        {
            get { return _start; }
            set { _start = value; }
        }

        int _end = 0;

        public int End
        {
            get { return _end; }
            set { _end = value; }
        }


        /// <summary>
        /// Checked once per user inside search(); setting it true ends the scan before the next
        /// user, but hits gathered so far are still sorted, stored and announced.
        /// </summary>
        bool _isstop = false;

        public bool Isstop
        {
            get { return _isstop; }
            set { _isstop = value; }
        }

        string _keyword = "";

        public string Keyword
        {
            get { return _keyword; }
            set { _keyword = value; }
        }
        /// <summary>
        /// Maps Jid (or Id when Jid is empty) to match score, filled with at most five entries
        /// inserted in descending score order; a search with no hits leaves the previous contents
        /// in place.
        /// </summary>
        Dictionary<string, int> _overdata = new Dictionary<string, int>();

        public Dictionary<string, int> Overdata
        {
            get { return _overdata; }
            set { _overdata = value; }
        }

        /// <summary>
        /// Only the keys are consulted, as the set of allowed Jids; the values are ignored.
        /// </summary>
        Dictionary<string, string> _filters = new Dictionary<string, string>();

        public Dictionary<string, string> Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }


        public searchsingle()
        {


        }
        public searchsingle(int _s, int _e)
        {
            _start = _s;
            _end = _e;


        }
        public searchsingle(int _s, int _e, Dictionary<string, string> _filter)
        {
            _start = _s;
            _end = _e;
            _filters = _filter;
            _searchfilter = true;


        }
        public void search()
        {
            Dictionary<string, int> _searchover = new Dictionary<string, int>();

            for (int i = _start; i < _end && i < dataInfos.getinstance().Lstfriend.Count; i++)
            {

                if (_isstop == true)
                {
                    break;
                }
                DRALEDEX.imbo.leapuser _user = dataInfos.getinstance().Lstfriend[i];

                if (string.IsNullOrEmpty(_user.Userid))
                {
                    continue;
                }
                // Under filtering, a user with an empty Jid is skipped even though it has an Id.
                if (_searchfilter)
                {
                    if (string.IsNullOrEmpty(_user.Jid) || (!_filters.ContainsKey(_user.Jid)))
                    {
                        continue;
                    }
                }
                string _sname = _user.Name;
                string _spy = _user.Py;
                // Computed once and cached on the user object in the shared list, so later
                // searches reuse it.
                if (string.IsNullOrEmpty(_spy))
                {
                    _user.Py = _spy = GetPinyin(_sname);


                }
                string _sfpy = _user.Pyfirst;
                if (string.IsNullOrEmpty(_sfpy))
                {
                    _user.Pyfirst = _sfpy = GetFirstPinyin(_sname);

                }
                List<string> _ls = new List<string>();
                _ls.Add(_sname);
                _ls.Add(_spy);
                _ls.Add(_sfpy);
                // -99 is MatchData's no-match value, so a user counts only when one of the three
                // strings scores above zero.
                int _max = -99;
                for (int j = 0; j < _ls.Count; j++)
                {
                    // Example: keyword "ZS" against full pinyin ZHANGSAN scores -3 through the
                    // character fallback, while initials "ZS" contain it at index 0 and score 99,
                    // so _max ends at 99.
                    int _mvalue = MatchData(_keyword, _ls[j]);
                    if (_mvalue > _max)
                    {
                        _max = _mvalue;

                    }
                }


                if (_max > 0)
                {

                    // Two users with the same key keep only the first one scanned, even if a later
                    // one scores higher.
                    string _key = "";
                    if (!string.IsNullOrEmpty(_user.Jid))
                    {
                        _key = _user.Jid;
                    }
                    else
                    {
                        _key = _user.Id;
                    }
                    if (!_searchover.ContainsKey(_key))
                    {
                        _searchover.Add(_key, _max);



                    }



                }




            }
            //排序
            if (_searchover.Count > 0)
            {

                // Exchange sort: pass i swaps in every later key with a higher score, so position
                // i ends holding the largest remaining score; equal scores are never swapped.
                List<string> _ks = new List<string>();
                _ks.AddRange(_searchover.Keys);
                for (int i = 0; i < _ks.Count; i++)
                {
                    for (int j = i + 1; j < _ks.Count; j++)
                    {
                        int _v1 = _searchover[_ks[i]];
                        int _v2 = _searchover[_ks[j]];
                        if (_v1 < _v2)
                        {
                            string _temp = _ks[i];
                            _ks[i] = _ks[j];
                            _ks[j] = _temp;


                        }

                    }

                }
                Dictionary<string, int> _ns = new Dictionary<string, int>();
                for (int i = 0; i < _ks.Count && i < 5; i++)
                {
                    _ns.Add(_ks[i], _searchover[_ks[i]]);
                }
                _overdata = _ns;

            }
            onsearchover?.Invoke();
        }

        /// <summary>
        /// Exact case-insensitive equality returns int.MaxValue; otherwise each getsubstring entry
        /// found in the source adds (source length minus found index) times (entry count minus
        /// entry position). For input "AB" and source "XAB", the list AB,A,B,A,B adds 10+8+3+4+1 =
        /// 26.
        /// </summary>
        private int MatchData2(string _input1, string _source)
        {
            if (string.IsNullOrEmpty(_input1) || string.IsNullOrEmpty(_source))
                return -99;
            string _input = _input1.ToUpper();
            string _source1 = _source.ToUpper();
            if (_input.Equals(_source1))
                return int.MaxValue;
            // Repeated fragments stay in the list and are each counted.
            List<string> _input_sub = getsubstring(_input);
            int _max = 0;
            int _s_l = _source1.Length;
            for (int i = 0; i < _input_sub.Count; i++)
            {
                int _index = _source1.IndexOf(_input_sub[i]);
                if (_index >= 0)
                {
                    _max += (_s_l - _index) * (_input_sub.Count - i);
                }
            }

            return _max;



        }
        /// <summary>
        /// Returns the string, then it without its last and without its first character, followed
        /// by the same expansion of each of those two. The count is 1 for one character and 3 plus
        /// twice the count for one character less, so 5 for "AB" and 13 for three characters.
        /// </summary>
        List<string> getsubstring(string _source)
        {
            List<string> _re = new List<string>();
            _re.Add(_source);
            if (_source.Length > 1)
            {
                string _sub = _source.Substring(0, _source.Length - 1);
                string _sub1 = _source.Substring(1, _source.Length - 1);
                _re.Add(_sub);
                _re.Add(_sub1);
                List<string> _s1 = getsubstring(_sub);
                List<string> _s2 = getsubstring(_sub1);
                if (_s1.Count > 0)
                    _re.AddRange(_s1);
                if (_s2.Count > 0)
                    _re.AddRange(_s2);
            }
            return _re;
        }
        /// <summary>
        /// Scores _input1 against _source; only _input1 is upper-cased, so mixed-case sources can
        /// miss. Keyword must not be null. A blank query scores -99, which search() never keeps.
        /// </summary>
        private int MatchData(string _input1, string _source)
        {
            if (_source == null)
                return -99;
            string _input = _input1.ToUpper();
            if (_input.Trim().Equals(""))
                return -99;
            // A direct substring hit scores 99 minus its index, so index 0 gives 99 and index 3
            // gives 96.
            int _index_first = _source.IndexOf(_input);
            if (_index_first > -1)
            {

                return 99 - _index_first;

            }
            else
            {

                // Fallback: each keyword character is located in turn, its index stored in _all,
                // or -1 when absent.
                int _result = -99;
                char[] _c = _input.ToCharArray();
                int[] _all = new int[_c.Length];
                // Holds, per character, its last found index as a string, so a repeated character
                // searches again after its previous hit, and once a character has failed, its
                // later occurrences are marked -1 without searching.
                Hashtable _ht = new Hashtable();
                for (int i = 0; i < _c.Length; i++)
                {
                    int _st = 0;
                    string _ch = _c[i].ToString().Trim();
                    if (_ht.ContainsKey(_ch))
                    {


                        _st = int.Parse(_ht[_ch].ToString());



                    }

                    if (_st == -1)
                    {
                        _all[i] = -1;
                    }
                    else
                    {
                        // Only positive indexes are advanced; a previous hit at index 0 leaves the
                        // search starting at 0.
                        if (_st > 0)
                            _st = _st + 1;
                        _all[i] = _source.IndexOf(_ch, _st);
                    }


                    if (!_ht.ContainsKey(_ch))
                    {

                        _ht.Add(_ch, _all[i].ToString().Trim());
                    }
                    else
                    {
                        _ht[_ch] = _all[i].ToString();

                    }


                }

                // _all_len counts found characters; _gap_len adds a penalty for each step whose
                // index is not one past the previous index.
                int _all_len = 0;
                int _gap_len = 0;

                Boolean _first_index_0 = false;
                int _left_index = -1;
                for (int i = 0; i < _all.Length; i++)
                {
                    if (i == 0)
                    {
                        if (_all[0] > -1)
                            _first_index_0 = true;

                    }

                    if (_all[i] > -1)
                    {
                        _all_len += 1;
                    }
                    if (i > 0)
                    {

                        // Adjacent indexes add nothing; any other step adds the distance between
                        // the two indexes, plus 4 when the previous character was missing, or plus
                        // 2 when the index moved backwards.
                        if (_left_index == -1 || (!(_all[i] - 1 == _left_index)))
                        {
                            int _g = _all[i] > _left_index ? _all[i] - _left_index : _left_index - _all[i];
                            if (_left_index == -1)
                            {//处理"注"左边为-1的情况；

                                _g += 4;

                            }
                            else if (_all[i] < _left_index)
                            {//处理注双L,右边先出现，左边后出现的情况；


                                _g += 2;

                            }
                            _gap_len += _g;
                        }


                    }
                    _left_index = _all[i];




                }
                // Example "ABD" against "ABCD": indexes 0,1,3, only the B-to-D step adds 2, so the
                // score is 3 - 2 - 0 = 1; "ZS" against ZHANGSAN gives indexes 0,5 and 2 - 5 - 0 =
                // -3.
                if (_first_index_0)
                {

                    _result = _all_len - _gap_len-_all[0];


                }
                else
                {

                    if (_all_len > 0)
                    {

                        // Subtracting 30 means this branch can only be positive for keywords
                        // longer than 30 characters; with no character found the result stays -99.
                        _result = _all_len - _gap_len-30;

                    }

                }
























                return _result;


            }

        }

        /// <summary> 
        /// 取得一个汉字的完整拼音，如"激"的拼音为"JI" 
        /// </summary> 
        public static string GetPinyin(string str)
        {

            string _st = string.Empty;
            // str must not be null.
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                try
                {

                    // ChineseChar throws for characters it does not support, such as Latin letters
                    // or digits, and the catch copies those characters unchanged.
                    ChineseChar chineseChar = new ChineseChar(c);
                    string t = chineseChar.Pinyins[0];
                    // Pinyins[0] is the first listed reading, ending in a tone digit that this
                    // Substring drops; characters with several readings use that first one.
                    _st += t.Substring(0, t.Length - 1);


                }
                catch
                {
                    _st += c.ToString();
                }

            }

            return

            _st;
        }
        /// <summary> 
        /// 取得一个汉字的拼音第一个字母，如"重"的拼音为"C" 
        /// </summary> 
        public static string GetFirstPinyin(string str)
        {

            string _st = string.Empty;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                try
                {
                    ChineseChar chineseChar = new ChineseChar(c);
                    string t = chineseChar.Pinyins[0];
                    // Keeps one letter per Chinese character, so three Chinese characters give
                    // three letters, while other characters pass through as they are.
                    _st += t.Substring(0, 1);
                }
                catch
                {
                    _st += c.ToString();
                }

            }

            return

            _st;
        }

    }
}
