/*
 * Typed settings bound to one key of a configuration provider. AbstractItem checks and holds the
 * provider and key, and builds a change notifier on the provider's pool for everything under that
 * key. AbstractItem<T> exposes Value, which passes straight to the subclass's GetValue and
 * SetValue, and keeps the default that subclasses hand to the provider.
 */
using System;
using Dorsavan.Configuration;
using System.Text.RegularExpressions;

namespace Dorsavan.Configuration.Provider
{
    public abstract class AbstractItem
    {
        public IConfigurationProvider Configuration
        {
            get;
            internal set;
        }

        public string Key
        {
            get;
            protected set;
        }

        /// <summary>
        /// Both arguments are required, and null throws ArgumentNullException.
        /// </summary>
        protected AbstractItem(IConfigurationProvider configuration, string key)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            this.Configuration = configuration;
            this.Key = key;
        }


        /// <summary>
        /// The pattern "^a\.b" lets the pool read only below "a". The pool also matches it ignoring
        /// case.
        /// </summary>
        public IConfigurationChangedNotifier GetChangedNotifier()
        {
            return Configuration.ConfigurationPool.GetChangedNotifier(new Regex(KeyRegex()));
        }

        /// <summary>
        /// Only dots are escaped and there is no end anchor, so key "a.b" gives "^a\.b", which also
        /// matches "a.bc" and "a.b.c".
        /// </summary>
        protected string KeyRegex()
        {
            return "^" + Key.Replace(".", @"\.");
        }
    }

    public abstract class AbstractItem<T> : AbstractItem
    {
        public abstract T GetValue();
        public abstract void SetValue(T value);

        /// <summary>
        /// Every get and set goes to the provider; nothing is cached here.
        /// </summary>
        public T Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        public T DefaultValue
        {
            get;
            protected set;
        }

        protected AbstractItem(IConfigurationProvider configuration, string key, T defaultValue)
            : base(configuration, key)
        {
            this.DefaultValue = defaultValue;
        }
    }
}
