// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System;

namespace WELNEVEL.SystemEx
{
    /// <summary>
    /// One instance of T, made on first use.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
