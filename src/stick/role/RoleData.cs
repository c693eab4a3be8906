/*
 * Declares a sealed role class whose buff and debuff methods all have empty bodies and do nothing.
 */
using UnityEngine;

namespace stick.role{
    /*角色*/
    sealed class RoleData
    {
        public void addDebuff(){

        }

        public void removeDebuff(){

        }

        public void updateDebuffList(){

        }

        public void addBuff(){

        }

        public void removeBuff(){

        }

        public void updateBuffList(){

        }
    }
}
