namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// Struct containing information about a validation error.
    /// </summary>
    /// 
    public struct ValidationErrorInfo
    {
        private ValidationError error;
        /// <summary>
        /// Gets the <see cref="ValidationError"/> of this error.
        /// </summary>
        /// 
        public ValidationError Error { get { return this.error; } }
    
        private string column;
        /// <summary>
        /// Gets the name of the column in which this error occurred.
        /// </summary>
        /// 
        public string Column { get { return this.column; } }
    
        /// <summary>
        /// Only this internal constructor fills the fields. Outside the assembly only the default
        /// value, with a null Column, can be created.
        /// </summary>
        internal ValidationErrorInfo(ValidationError error, string column)
        {
            this.error = error;
            this.column = column;
        }
    }
}
