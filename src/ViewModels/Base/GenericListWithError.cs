using System.Collections.Generic;

namespace zenvevan.ViewModels.Base
{
    /// <summary>
    /// Result wrapper that carries a list together with an error flag and message. GenericList
    /// starts empty, never null.
    /// </summary>
    public class GenericListWithError<T> where T : class
    {
        /// <summary>
        /// Generic List
        /// </summary>
        public List<T> GenericList { get; set; }

        /// <summary>
        /// Show if a error appears
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// error message
        /// </summary>
        public string MessageError { get; set; }
        public GenericListWithError()
        {
            GenericList = new List<T>();
        }

    }
}
