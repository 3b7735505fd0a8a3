/*
 * Keeps one shared object per key, building it through the abstract Create the first time Find
 * asks for that key and returning the stored one after that. ControllerPool is a lazily created
 * single instance that maps channel indexes to ISimplePlayerRecorder controllers fetched from an
 * AppServerMgrProxy, which AssignServer must supply before GetController is called. GetController
 * connects the proxy if needed, then checks the cached controller by reading its State. On a
 * timeout or stolen channel it drops the cache entry and fetches once more. CleanChannel
 * optionally disposes every cached controller and then empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using GrassValley.Mseries.Control;
using GrassValley.Mseries.AppServer;
using MediaServerChannelControllerGlobals;
using System.Diagnostics;

namespace MediaServerChannelController
{
    //Flyweight Pattern - share objects instead of new. For server.

    public abstract class FlyweightPool<TKey, TValue> where TValue : class
    {
        private Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        protected FlyweightPool()
        {
        }

        /// <summary>
        /// Called only by Find on a cache miss; whatever it returns, null included, is stored for
        /// that key.
        /// </summary>
        protected abstract TValue Create(TKey key);

        public TValue Find(TKey key)
        {
            TValue value;
            // A stored null still counts as a hit, so Create is not called again for that key
            // until Remove or CleanUp.
            if (!objects.TryGetValue(key, out value))
            {
                value = Create(key);
                objects[key] = value;
            }

            return value;
        }

        /// <summary>
        /// Removing a key makes the next Find for it call Create again, which is how Retry gets a
        /// fresh controller.
        /// </summary>
        public void Remove (TKey key)
        {
            objects.Remove(key);
        }

        public void CleanUp()
        {
            objects.Clear();
        }

        /// <summary>
        /// Values are yielded lazily from the live dictionary, so the cache must not change while a
        /// caller is still iterating.
        /// </summary>
        public IEnumerable<TValue> ValueList
        {
            get
            {
                if (objects.Count > 0)
                {
                    foreach (KeyValuePair<TKey, TValue> pair in objects)
                    {
                        yield return pair.Value;
                    }
                }
                yield break;
            }
        }
    }

    public class ControllerPool : FlyweightPool<int, ISimplePlayerRecorder>
    {
        static ControllerPool instance = null;
        public static ControllerPool Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new ControllerPool();
                }
                return instance;
            }
        }

        private AppServerMgrProxy appServerMgrProxy;

        private string appName;


        /// <summary>
        /// Returns null when no proxy has been assigned, or when the proxy's controller does not
        /// implement ISimplePlayerRecorder.
        /// </summary>
        protected override ISimplePlayerRecorder Create(int chanIndex)
        {
            ISimplePlayerRecorder recorder = null;
            if(appServerMgrProxy != null)
            {
                recorder = appServerMgrProxy.GetController(chanIndex) as ISimplePlayerRecorder;
            }
            return recorder;
        }

        public void AssignServer(string appName, AppServerMgrProxy appServerMgrProxy)
        {
            this.appServerMgrProxy = appServerMgrProxy;
            this.appName = appName;
        }

        /// <summary>
        /// Disposal finishes before CleanUp runs, because clearing the dictionary during the
        /// ValueList loop would break the enumeration.
        /// </summary>
        public void CleanChannel(bool isDisposable)
        {
            if (isDisposable)
            {
                foreach (ISimplePlayerRecorder value in ValueList)
                {
                    if (value != null)
                        value.Dispose();

                }
            }
            CleanUp();
        }

        /// <summary>
        /// AssignServer must have run first, because appServerMgrProxy is dereferenced without a null
        /// check.
        /// </summary>
        public ISimplePlayerRecorder GetController(int chanIndex)
        {
            if(!appServerMgrProxy.IsConnected())
            {
                appServerMgrProxy.Connect();
            }

            // Checked again because Connect may fail, and the method then returns null without
            // touching the cache.
            if(appServerMgrProxy.IsConnected())
            {
                ISimplePlayerRecorder recorder = Find(chanIndex);
                InfoType availability = ControllerValidator(recorder);
                switch (availability)
                {
                    case InfoType.NORMAL:
                        return recorder;
                    // Only these two states are treated as recoverable; the stale entry is dropped
                    // so that Find builds a new one.
                    case InfoType.TIMEOUT:
                    case InfoType.STOLEN:
                        {
                            Remove(chanIndex);
                            return Retry(chanIndex);
                        }
                    // UNKNOWN leaves the entry cached, so a later call validates the same object
                    // again.
                    case InfoType.UNKNOWN:
                    default:
                        {
                            return null;
                        }
                }
            }
            return null;
        }
        /// <summary>
        /// Reading State is the liveness probe: a non-empty value means NORMAL, and null or empty
        /// means UNKNOWN. A null controller throws NullReferenceException, which maps to UNKNOWN,
        /// and any other exception type propagates to the caller.
        /// </summary>
        private InfoType ControllerValidator(ISimplePlayerRecorder controller)//Check controller live or not
        {
            try
            {
                if (!string.IsNullOrEmpty(controller.State))
                {
                    return InfoType.NORMAL;
                }
                else
                {
                    return InfoType.UNKNOWN;
                }
            }
            catch (StolenChannelException e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetController function in ControllerPool :{0}", e.ToString()));
                return InfoType.STOLEN;
            }
            catch (NullReferenceException e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetController function in ControllerPool :{0}", e.ToString()));
                return InfoType.UNKNOWN;
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetController function in ControllerPool :{0}", e.ToString()));
                return InfoType.TIMEOUT;
            }
        }
        /// <summary>
        /// Makes a single further attempt with no loop; a second failure of any kind gives null and
        /// leaves the new entry cached.
        /// </summary>
        private ISimplePlayerRecorder Retry(int chanIndex)
        {
            ISimplePlayerRecorder recorder = Find(chanIndex);
            InfoType availability = ControllerValidator(recorder);
            if (availability == InfoType.NORMAL)
            {
                return recorder;
            }
            else
            {
                return null;
            }
        }
    }

}
