/*
 * Returns UTC time spans measured from fixed epochs. Also runs a coroutine that applies an action
 * to each item of a collection, spread over a set duration. The coroutine holds the collection
 * weakly and stops once it has been collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class TimeUtils
    {
        public static TimeSpan GetTimestamp()
        {
            return DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
        }
        
        public static TimeSpan GetMilleniumTimestamp()
        {
            return DateTime.UtcNow.Subtract(new DateTime(2000, 1, 1));
        }
        
        public static TimeSpan GetRuntimeTimestamp()
        {
            return DateTime.UtcNow.Subtract(new DateTime(2020, 1, 1));
        }

        /// <summary>
        /// Spreads each pass evenly over duration. With a duration of 2 and four items, the action
        /// runs every 0.5 seconds, so one pass takes about 2 seconds.
        /// </summary>
        public static IEnumerator RoutineList<T>(WeakReference objects ,float duration, Action<T> action)
        {
            while (objects.IsAlive)
            {
                // Copies the items into a list, so changes to the collection during a wait do not
                // affect the current pass.
                var targetObjects = (objects.Target as ICollection<T>).ToList();
                // An empty collection waits one full duration and checks again, which avoids
                // dividing by a count of zero.
                if (targetObjects.Count == 0)
                {
                    yield return new WaitForSeconds(duration);
                    continue;
                }
                
                var waiting = duration / (targetObjects.Count);
                foreach (var t in targetObjects) 
                {
                    action.Invoke(t);
                    yield return new WaitForSeconds(waiting);
                    // Checked again after each wait, because the collection can be collected
                    // during the pause.
                    if (objects.IsAlive == false)
                    {
                        break;
                    }
                }
            }
            
            yield return null;
        }
    }
}
