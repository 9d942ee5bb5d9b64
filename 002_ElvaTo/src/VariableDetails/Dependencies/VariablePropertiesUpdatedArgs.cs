/*
 * Carries the property list that CheckProperties has just refreshed with new values.
 */
using System;
using System.Collections.Generic;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariablePropertiesUpdatedArgs : EventArgs
    {
        public IEnumerable<VariablePropertyWithValue> Properties { get; set; }
    }
}
