/*
 * Draws random indexes that avoid a given set of excluded values.
 */
using System;

namespace com.quadaro.commons
{
    public class GeneralHelper
    {

        static Random random = new Random();

        /// <summary>
        /// Returns true when value occurs anywhere in rest; an empty array gives false.
        /// </summary>
        private static bool isSame(int value, int[] rest)
        {
            bool flag = false;
            foreach (int i in rest)
            {
                flag = flag || i == value;
            }
            return flag;
        }

        public static int getRandomIndex(int count, int[] rest)
        {
            int size = count;
            // Random.Next(count) gives 0 to count-1 and is redrawn while the result is listed in
            // rest; for example, count 3 with rest {0,2} can only return 1.
            int index = random.Next(size);
            bool equals = isSame(index, rest);
            while (index < 0 || index >= size || equals)
            {
                equals = false;
                index = random.Next(size);
                equals = isSame(index, rest);
            }
            return index;
        }

    }

}
