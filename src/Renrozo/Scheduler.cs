using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Renrozo
{
    public class Scheduler
    {
        /// <summary>
        /// The timer table is a plain Dictionary shared statically with no locking, so calls from
        /// several threads at once can corrupt it.
        /// </summary>
        private static Dictionary<string, Timer> Timers = new Dictionary<string, Timer>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The work of each timer started through Schedule, so Trigger can run it out of turn.
        /// </summary>
        private static readonly Dictionary<string, Action> Actions = new(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Starts a timer as Start does and keeps its work under the key.
        /// </summary>
        public static Task Schedule(double delay, double interval, Action action, string key)
        {
            lock (Actions) Actions[key] = action;
            return Start(delay, interval, action, key);
        }

        /// <summary>
        /// Runs the work scheduled under the key now, on the thread pool; an unknown key does nothing.
        /// </summary>
        public static Task Trigger(string key)
        {
            Action action;
            lock (Actions) Actions.TryGetValue(key, out action);
            return action == null ? Task.CompletedTask : Task.Run(action);
        }

        /// <summary>
        /// 시간 스케줄러를 가동합니다.
        /// </summary>
        /// <param name="delay">딜레이</param>
        /// <param name="interval">인터벌</param>
        /// <param name="action">작업</param>
        /// <param name="key">등록 조회 키</param>
        public static async Task Start(double delay, double interval, Action action, string key)
        {
            bool added = false;
            while (!added)
            {
                // The timer starts firing before it is registered, and a new timer is created on
                // every retry without the previous one being disposed.
                Timer timer = new Timer(delegate
                {
                    action();
                }, null, TimeSpan.FromSeconds(delay), TimeSpan.FromSeconds(interval));
                // Keys are matched without regard to case, so an existing timer under the same
                // name in different casing is stopped first.
                if (Timers.Any((KeyValuePair<string, Timer> p) => string.Equals(p.Key, key, StringComparison.InvariantCultureIgnoreCase)))
                {
                    await Stop(key);
                }
                added = Timers.TryAdd(key, timer);
                if (!added)
                {
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// 특정 스케줄러 타이머를 중지합니다.
        /// </summary>
        /// <param name="key">키</param>
        public static async Task Stop(string key)
        {
            Timer value = null;
            try
            {
                KeyValuePair<string, Timer> pair = Timers.FirstOrDefault((KeyValuePair<string, Timer> p) => string.Equals(p.Key, key, StringComparison.InvariantCultureIgnoreCase));
                // A default pair means no key matched.
                if (pair.Equals(default(KeyValuePair<string, Timer>)))
                {
                    return;
                }
                value = pair.Value;
            }
            catch
            {
            }
            if (value == null)
            {
                return;
            }
            // Change(-1, -1) stops further callbacks before disposal.
            value.Change(-1, -1);
            try
            {
                await value.DisposeAsync();
            }
            catch
            {
            }
            // The table ignores case, so the match is removed whatever the key's case.
            Timers.Remove(key);
        }

        /// <summary>
        /// 살행된 모든 타이머를 정지합니다.
        /// </summary>
        public static async Task StopAll()
        {
            foreach (KeyValuePair<string, Timer> item in Timers)
            {
                Timer value = item.Value;
                value.Change(-1, -1);
                try
                {
                    await value.DisposeAsync();
                }
                catch
                {
                }
                // Removing entries while enumerating the dictionary invalidates the enumerator.
                Timers.Remove(item.Key);
            }
        }
    }
}
