/*
 * Extends the log4net pattern layout so that a %property{Name} conversion reads the public
 * property with that name from the logged message object through reflection. It writes that
 * property's value to the output. When no name is given, it writes the whole property dictionary
 * of the logging event.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Layout.Pattern;
using log4net.Util;
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace Allevik.FrameWorkCore.Log
{
    public class MyLayout : PatternLayout
    {
        public MyLayout()
            : base()
        {
            // Maps the property conversion name in this layout's patterns to the reflection-based
            // converter below, so a pattern like %property{Content} is resolved against the
            // message object.
            this.AddConverter("property", typeof(MyMessagePatternConverter));
        }
    }

    public class MyMessagePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, log4net.Core.LoggingEvent loggingEvent)
        {
            if ((Option) != null)
            {
                // Option holds the text inside the braces after the conversion name. With a name,
                // one property value is written. Without one, every event property is written.
                PatternConverter.WriteObject(writer, loggingEvent.Repository, LookupProperty(Option, loggingEvent));
            }
            else
            {
                PatternConverter.WriteDictionary(writer, loggingEvent.Repository, loggingEvent.GetProperties() as IDictionary);
            }
        }
        /// <summary>
        /// Returns an empty string when the runtime type of the message object has no public
        /// instance property with exactly this name, since GetProperty matches names
        /// case-sensitively by default.
        /// </summary>
        private object LookupProperty(string property, log4net.Core.LoggingEvent loggingEvent)
        {
            object propertyValue = string.Empty;
            PropertyInfo propertyInfo = loggingEvent.MessageObject.GetType().GetProperty(property);
            if (propertyInfo != null)
                propertyValue = propertyInfo.GetValue(loggingEvent.MessageObject, null);
            return propertyValue;
        }
    }
}
