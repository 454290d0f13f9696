using System;

namespace NorsaVex.CMM.ControlPanel {
  /// <summary>
  /// Represents errors that occur while trying to access shared memroy.
  /// </summary>
  [Serializable]
  public class SharedMemoryException : ApplicationException {
    /// <summary>
    /// Initializes a new instance of the <see cref="SharedMemoryException" /> class.
    /// </summary>
    public SharedMemoryException() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedMemoryException" /> class with a specified error message.
    /// </summary>
    public SharedMemoryException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedMemoryException" /> class with a specified error message and a reference to the inner exception.
    /// </summary>
    public SharedMemoryException(string message, Exception inner) : base(message, inner) { }
  }
}
