using System;

namespace Assets.Common.Source
{
    /// <summary>
    /// One instance of T, made on first use (T's constructor may be private).
    /// </summary>
    public abstract class SFSingleton<T> where T : class
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (T)Activator.CreateInstance(typeof(T), true);
                }
                return _instance;
            }
        }
    }
}
