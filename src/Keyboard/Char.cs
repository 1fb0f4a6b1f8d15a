/*
 * Holds a key's lowercase and uppercase characters, with one symbol filling both; GetChar returns
 * the uppercase one only when caps is true.
 */
using UnityEngine;

namespace Keyboard
{
    public struct Char
    {
        private char lower;
        private char upper;


        public Char(char symbol)
        {
            lower = upper = symbol;
        }

        public Char(char lower, char upper)
        {
            this.lower = lower;
            this.upper = upper;
        }

        public char GetChar(bool caps)
        {
            if(!caps)
            {
                return lower;
            }
            return upper;
        }

    }
}
