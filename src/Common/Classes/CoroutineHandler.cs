/*
 * Runs a coroutine on a throwaway GameObject, so code outside any MonoBehaviour can start it with
 * Start_Coroutine and end it with Stop, which stops the routine and destroys the object.
 */
using UnityEngine;
using System.Collections;

namespace Common.Classes
{
    public class CoroutineHandler : MonoBehaviour
    {
        IEnumerator enumerator = null;

        void Coroutine(IEnumerator cort)
        {
            enumerator = cort;
            StartCoroutine(cort);
        }

        private void Update()
        {
            if (enumerator != null)
            {
                // The object is destroyed as soon as the enumerator's Current reads null, as it
                // does after a yield return null.
                if (enumerator.Current == null)
                {
                    Destroy(this.gameObject);
                }
            }
        }

        public void Stop()
        {
            StopCoroutine(enumerator);
            Destroy(gameObject);
        }

        public static CoroutineHandler Start_Coroutine(IEnumerator cort)
        {
            GameObject g = new GameObject("CoroutineHandler");
            CoroutineHandler handler = g.AddComponent<CoroutineHandler>();

            if (handler)
            {
                handler.Coroutine(cort);
            }

            return handler;
        }

    }
}
