/*
 * Checks a batch's events before sending and throws ValidationException at the first rule that
 * fails. Each event is checked by position, and the position goes into the message.
 */
using System;
using Atlassian.AnalyticsService.Client.Model;
using Atlassian.AnalyticsService.Client.Utils;

namespace Atlassian.AnalyticsService.Client.Validation
{
    public class TemporaryValidator
    {
        public static void Validate(Batch batch)
        {
            batch.Events.ForEachWithIndex((ep, idx) => { Validate(ep, idx); });
        }

        public static void Validate(Event @event, int index)
        {
            var eventDesc = $"event[{index}]";
            // Only Screen and Track events have rules; every other type passes unchecked.
            switch (@event.Type)
            {
                case EventType.Screen:
                    ValidateNotEmpty(@event.Name, nameof(@event.Name), eventDesc);
                    break;
                case EventType.Track:
                    ValidateNotEmpty(@event.Name, nameof(@event.Name), eventDesc);
                    var eventPropertiesDesc = $"event[{index}].properties";
                    // Properties must be checked for null before its members are read.
                    ValidateNotNull(@event.Properties, nameof(@event.Properties), eventPropertiesDesc);
                    // A failure here reads, for example, "event[2].properties.Action can not be
                    // empty".
                    ValidateNotEmpty(@event.Properties.Action, nameof(@event.Properties.Action), eventPropertiesDesc);
                    ValidateNotEmpty(@event.Properties.ActionSubject, nameof(@event.Properties.ActionSubject), eventPropertiesDesc);
                    break;
            }
        }

        private static void ValidateNotNull(object propertyValue, string propertyName, string parentName)
        {
            if (propertyValue == null)
            {
                throw new ValidationException($"{parentName}.{propertyName} can not be null");
            }
        }
        
        private static void ValidateNotEmpty(string propertyValue, string propertyName, string parentName)
        {
            // Null, empty and whitespace-only strings all fail.
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                throw new ValidationException($"{parentName}.{propertyName} can not be empty");
            }
        }
    }
    
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
