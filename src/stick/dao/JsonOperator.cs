/*
 * An empty class whose constructor and finalizer do nothing.
 */
using UnityEngine;

namespace stick.dao
{
    public class JsonOperator
    {
        public JsonOperator()
        {
        }

        ~JsonOperator()
        {

        }
    }
}
