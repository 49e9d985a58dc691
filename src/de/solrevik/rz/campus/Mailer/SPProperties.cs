/*
 * Thin wrapper over an SPWeb's property bag. Reads return an empty string for a missing key, and
 * each write or delete is saved to the web at once.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class SPProperties
    {
        private SPPropertyBag properties;
        private SPWeb web;
        public string this[string key]
        {
            get { return GetValue(key); }
        }

        public SPProperties(SPWeb webCurrent)
        {
            this.web = webCurrent;
            // The bag is taken once here; later assignments to CurrentWeb do not switch the bag
            // this object uses.
            this.properties = this.CurrentWeb.Properties;
        }

        public bool ExistsKey(string key)
        {
            return this.properties.ContainsKey(key);
        }

        protected string GetValue(string key)
        {
            if (ExistsKey(key))
            {
                return this.properties[key];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds the key or replaces its value, then Update stores the bag, so every call is a save.
        /// </summary>
        public void SetValue(string key, string Value)
        {
            if (ExistsKey(key))
            {
                this.properties[key] = Value;
            }
            else
            {
                this.properties.Add(key, Value);
            }

            this.properties.Update();
        }

        public void DeleteKey(string key)
        {
            this.properties.Remove(key);
            this.properties.Update();
        }

        public SPWeb CurrentWeb
        {
            get { return web; }
            set { web = value; }
        }
    }
}
