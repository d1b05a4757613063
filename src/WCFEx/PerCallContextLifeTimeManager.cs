/*
 * Unity lifetime manager that keeps one resolved object per web request, or per logical call
 * context when there is no current HttpContext. Each manager stores its value under its own key in
 * HttpContext.Items or in CallContext logical data. Unity's get, set and remove calls read, write
 * and dispose that single slot, and NoValue tells Unity to build a new object.
 */
using System;
using System.Collections.Concurrent;

namespace Allevik.FrameWorkCore.WCFEx
{
    public class PerCallContextLifeTimeManager : Unity.Lifetime.LifetimeManager, Unity.Lifetime.ITypeLifetimeManager
    {
        /// <summary>
        /// Random per instance, so two registrations never share a slot.
        /// </summary>
        private readonly string _key = string.Format(System.Globalization.CultureInfo.InvariantCulture, "PerCallContextLifeTimeManager_{0}", Guid.NewGuid());
        public override object GetValue(Unity.Lifetime.ILifetimeContainer container = null)
        {
            if (FrameWorkCore.BaseClass.ServiceLocator.HttpContext != null)
            {
                return FrameWorkCore.BaseClass.ServiceLocator.HttpContext.Items[_key] ?? NoValue;
            }
            else
            {
                return FrameWorkCore.BaseClass.CallContext.LogicalGetData(_key) ?? NoValue;
            }
        }

        public override void SetValue(object newValue, Unity.Lifetime.ILifetimeContainer container = null)
        {
            if (FrameWorkCore.BaseClass.ServiceLocator.HttpContext != null)
            {
                // Items.Add rejects a key that is already present, so a value can be set only once
                // per request unless it is removed first.
                FrameWorkCore.BaseClass.ServiceLocator.HttpContext.Items.Add(_key, newValue);
            }
            else
            {
                FrameWorkCore.BaseClass.CallContext.LogicalSetData(_key, newValue);
            }
        }

        public override void RemoveValue(Unity.Lifetime.ILifetimeContainer container = null)
        {
            if (FrameWorkCore.BaseClass.ServiceLocator.HttpContext != null)
            {
                (FrameWorkCore.BaseClass.ServiceLocator.HttpContext.Items[_key] as IDisposable)?.Dispose();
                FrameWorkCore.BaseClass.ServiceLocator.HttpContext.Items.Remove(_key);
            }
            else
            {
                (FrameWorkCore.BaseClass.CallContext.LogicalGetData(_key) as IDisposable)?.Dispose();
                FrameWorkCore.BaseClass.CallContext.LogicalSetData(_key, null);
            }
        }

        protected override Unity.Lifetime.LifetimeManager OnCreateLifetimeManager()
        {
            // A fresh manager, and so a fresh key, is returned for each registration Unity derives
            // from this one.
            return new PerCallContextLifeTimeManager();
        }
    }
}
