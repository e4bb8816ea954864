/*
 * Runs a keyword search over the friend list from dataInfos.getinstance().Lstfriend by splitting
 * it into searchsingle workers of 100 positions each and starting one thread per worker. Once
 * every worker has reported, it merges their key-to-score results and raises onsearchovered with
 * at most five top-scoring keys. Each search call first runs stopsearch, which flags, empties and
 * unhooks the current workers and clears the list, so every call builds fresh workers. The merged
 * dictionary and the finish counter are shared between worker callbacks and the next search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRALEDEX.dataPro.searchPro
{
    public class searchMain
    {
        public delegate void searchovered(Dictionary<string, int> _overdata);
        public event searchovered onsearchovered;

        /// <summary>
        /// Merged results; merging may replace this with a new trimmed dictionary, and the object
        /// handed to onsearchovered is the same one the next search call clears.
        /// </summary>
        private Dictionary<string, int> _allsearch =new Dictionary<string,int>();
        /// <summary>
        /// 搜索线程
        /// </summary>
        private List<searchsingle> _lstpro = new List<searchsingle>();
        /// <summary>
        /// Counts finished workers with one entry per callback, and also serves as the lock for
        /// that count.
        /// </summary>
        private List<int> _finished = new List<int>();
        public void search(string _keyword)
        {
            try
            {
                stopsearch();
                this._allsearch.Clear();
                this._finished.Clear();
                if (this._lstpro.Count == 0)
                {
                    int _count = dataInfos.getinstance().Lstfriend.Count;
                    for (int i = 0; i < _count; i += 100)
                    {
                        // One worker per block of 100: for 250 friends the bounds are (0,100),
                        // (100,200) and (200,300); with no friends no worker is made, no thread
                        // starts and onsearchovered is never raised.
                        searchsingle ss= new searchsingle(i, i + 100);
                        ss.onsearchover+=new searchsingle.searchover(_single_onsearchover);
                        this._lstpro.Add(ss);
                    }
                }
                for (int i = 0; i < this._lstpro.Count; i++)
                {
                    this._lstpro[i].Keyword = _keyword;
                    this._lstpro[i].Isstop = false;
                    // Each worker's search runs on its own new thread, and the call returns
                    // without waiting for any of them.
                    System.Threading.Thread th = new System.Threading.Thread(this._lstpro[i].search);
                    th.Start();
                }
            }
            catch
            {
            }
        }

        public void search(string _keyword,Dictionary<string,string> _filter)
        {
            try
            {
                stopsearch();
                this._allsearch.Clear();
                this._finished.Clear();
                if (this._lstpro.Count == 0)
                {
                    int _count = dataInfos.getinstance().Lstfriend.Count;
                    for (int i = 0; i < _count; i += 100)
                    {
                        // The filter is passed to each new worker's constructor; otherwise this
                        // overload works like search(string).
                        searchsingle ss = new searchsingle(i, i + 100,_filter);
                        ss.onsearchover += new searchsingle.searchover(_single_onsearchover);
                        this._lstpro.Add(ss);
                    }
                }
                for (int i = 0; i < this._lstpro.Count; i++)
                {
                    this._lstpro[i].Keyword = _keyword;
                    this._lstpro[i].Isstop = false;
                    System.Threading.Thread th = new System.Threading.Thread(this._lstpro[i].search);
                    th.Start();
                }
            }
            catch
            {
            }
        }

        private void _single_onsearchover()
        {
            // Workers finish on their own threads: each is counted under the lock, and only the
            // last one merges and reports.
            bool _islast;
            lock (this._finished)
            {
                this._finished.Add(1);
                _islast = this._finished.Count == this._lstpro.Count;
            }
            if (_islast)
            {
                // For each worker, keeps the highest score seen for each key across all workers
                // merged so far.
                for (int j = 0; j < _lstpro.Count; j++)
                {
                    Dictionary<string, int> dc = this._lstpro[j].Overdata;
                    foreach (string s in dc.Keys)
                    {
                        if (!_allsearch.ContainsKey(s))
                        {
                            _allsearch.Add(s, dc[s]);
                        }
                        else
                        {
                            if (_allsearch[s] < dc[s])
                            {
                                _allsearch[s] = dc[s];
                            }
                        }
                    }
                    #region 清洗数据
                    // Trimming runs after each worker is merged, not once at the end, so at most
                    // five keys carry into the next worker's merge; with five or fewer keys
                    // nothing is dropped.
                    if (_allsearch.Count > 5)
                    {
                        List<string> lisKey = new List<string>();
                        lisKey.AddRange(_allsearch.Keys);
                        // Exchange sort by descending score, in which each pass swaps any later
                        // key with a higher score into position mm. For A=3, B=7, C=5, pass 0
                        // gives B,A,C and pass 1 gives B,C,A. Equal scores are not swapped, so
                        // ties keep dictionary order.
                        for (int mm = 0; mm < lisKey.Count; mm++)
                        {
                            for (int n = mm + 1; n < lisKey.Count; n++)
                            {
                                int _scorem = _allsearch[lisKey[mm]];
                                int _scoren = _allsearch[lisKey[n]];
                                if (_scorem < _scoren)
                                {
                                    string _strvalue = lisKey[mm];
                                    lisKey[mm] = lisKey[n];
                                    lisKey[n] = _strvalue;
                                }
                            }
                        }
                        Dictionary<string, int> dcret = new Dictionary<string, int>();
                        // Copies the first five keys with their scores into a new dictionary.
                        for (int _index = 0; _index < lisKey.Count && _index < 5; _index++)
                        {
                            dcret.Add(lisKey[_index], this._allsearch[lisKey[_index]]);
                        }
                        this._allsearch = dcret;
                    }
                    #endregion
                }

                if (onsearchovered != null)
                {
                    // Runs on whichever thread delivered the final worker callback.
                    onsearchovered(_allsearch);
                }
            }
        }

        /// <summary>
        /// 取消查询动作
        /// </summary>
        public void stopsearch()
        {
            for (int i = 0; i < this._lstpro.Count; i++)
            {
                // Isstop asks a running worker to stop, and its Overdata is reset to empty; the -=
                // with a new delegate still removes the handler because delegates compare by
                // target and method.
                this._lstpro[i].Isstop = true;
                this._lstpro[i].Overdata = new Dictionary<string, int>();
                this._lstpro[i].onsearchover -= new searchsingle.searchover(_single_onsearchover);
            }
            // The next search makes new workers, with its own filter, over the friends of that moment.
            this._lstpro.Clear();
        }
    }
}
