/*
 * Receives a bound value pushed as an int, a float or a string.
 */
using UnityEngine;

namespace CoreX
{
    interface IBindingReceiver
    {
        void UpdateIntBindValue(int val);
        void UpdateFloatBindValue(float val);
        void UpdateStringBindValue(string val);
    }
}
