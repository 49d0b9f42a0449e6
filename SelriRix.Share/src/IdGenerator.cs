using System;
using System.Threading;

namespace SelriRix.Share
{
    // Hands out ids above a seed, normally ISeed.GetMaxID() of the list being added to
    public class IdGenerator
    {
        private int _id;

        public IdGenerator(int seed)
        {
            _id = seed;
        }

        // Returns the next id, moving on each call
        public int GetNextId()
        {
            return Interlocked.Increment(ref _id);
        }
    }
}
