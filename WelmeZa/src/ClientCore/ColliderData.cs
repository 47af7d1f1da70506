/*
 * Stores up to three integers on a Unity component; SetData fills them, and the second and third
 * default to -1.
 */
using UnityEngine;

namespace WelmeZa.ClientCore
{
    public class ColliderData : MonoBehaviour
    {
        public int data1;
        public int data2;
        public int data3;

        public void SetData(int data1, int data2 = -1, int data3 = -1)
        {
            this.data1 = data1;
            this.data2 = data2;
            this.data3 = data3;
        }
    }
}
