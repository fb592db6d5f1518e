/*
 * Hands out integer ids for responders and gives each one back once. GetAtIndex removes the entry
 * it finds, so a second lookup with the same id returns null. Ids start at 0 and increase by one
 * on each Add.
 */
using System.Collections.Generic;

namespace ObtaNo.IO
{
    public class ResponderList
    {
        private Dictionary<int, Responder> responders = new Dictionary<int, Responder>();
        private int id = 0;

        public ResponderList()
        {
        }

        public int Add(Responder responder)
        {
            int nextId = GetNextId();
            responders.Add(nextId, responder);
            return nextId;
        }

        public Responder GetAtIndex(int i)
        {
            Responder responder = null;
            if (responders.TryGetValue(i, out responder))
            {
                responders.Remove(i);
            }
            return responder;
        }

        private int GetNextId()
        {
            return id++;
        }
    }
}
