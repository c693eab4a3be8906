/*
 * Process-wide singleton registry that maps names to GameObjects. The first registration for a
 * name wins. Adding an existing name, or removing an unknown one, only logs a message and changes
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace stick.utils
{
    public class ResourcesDic
    {
        private static ResourcesDic _instance;

        private Dictionary<string, GameObject> _resDic;
        private ResourcesDic()
        {
            _resDic = new Dictionary<string, GameObject>();
        }


        public static ResourcesDic getInstance()
        {
            if(_instance == null)
            {
                _instance = new ResourcesDic();
            }
            return _instance;
        }

        public void addResToDic(string name, GameObject res)
        {
            // A duplicate name keeps the original object. A null name makes ContainsKey throw
            // ArgumentNullException.
            if (_resDic.ContainsKey(name))
            {
                Debug.Log("res is exists in ResourcesDic: "+ name);
            }else
            {
                _resDic.Add(name, res);
            }
        }
        public void removeResFromDic(string name)
        {
            if (_resDic.ContainsKey(name))
            {
                _resDic.Remove(name);
            }else
            {
                Debug.Log("res is not record in ResourcesDic: " + name);
            }
        }
    }
}
