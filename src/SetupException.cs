/*
 * Defines the exception type for the setup layer, with the usual constructors and a private
 * serialization constructor. Its factory joins arbitrary arguments into a message and wraps a
 * required inner exception.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>SetupException 类是初始化应用层专用的异常类。</summary>
    [Serializable]
    public class SetupException : Exception
    {
        #region Public Constructors
        /// <overloads>重载 <see cref="SetupException" /> 类的新实例。</overloads>
        /// <summary>初始化 <see cref="SetupException" /> 类的新实例。</summary>
        public SetupException()
        {
        }
        /// <summary>初始化 <see cref="SetupException" /> 类的新实例。</summary>
        /// <param name="message">描述异常的错误消息。</param>
        public SetupException(String message)
            : base(message)
        {
        }
        /// <summary>使用指定的序列化和上下文信息初始化 <see cref="SetupException" /> 类的新实例。</summary>
        /// <param name="info">存储序列化相关对象数据的对象。</param>
        /// <param name="context">包含关于此序列化相关数据源的信息的对象。</param>
        private SetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>使用指定的错误消息和对作为此异常原因的内部异常的引用初始化 <see cref="SetupException" /> 类的新实例。</summary>
        /// <param name="message">解释异常原因的错误消息。</param>
        /// <param name="innerException">导致当前异常的异常；如果未指定内部异常，则是一个 null 引用。</param>
        public SetupException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>创建初始化应用层专用的异常类。</summary>
        /// <param name="innerException">异常对象。</param>
        /// <param name="args">被替换的参数。</param>
        /// <returns>
        /// 一个 <see cref="SetupException" /> 的一个实例。
        /// </returns>
        public static SetupException CreateKDSetupException(Exception innerException, params object[] args)
        {
            StringBuilder sbErrMsg = new StringBuilder();
            // An inner exception is mandatory. A null one raises ArgumentNullException before any
            // argument is read.
            if (innerException == null)
            {
                throw new ArgumentNullException("innerException");
            }

            // A null args array leaves the message empty, so the result carries only the inner
            // exception.
            if (args != null)
            {
                foreach (object obj in args)
                {
                    // The space is added before the current item is checked. For ("a", null, "b")
                    // the message becomes "a", then "a " for the null, then "a  b" with two
                    // spaces. Leading null or empty items add nothing, because the builder is
                    // still empty.
                    if (sbErrMsg.Length != 0)
                    {
                        sbErrMsg.Append(" ");
                    }
                    // Null items and items whose ToString is empty contribute no text. Only the
                    // earlier separator may remain.
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        sbErrMsg.Append(obj.ToString());
                    }
                }
            }

            return new SetupException(sbErrMsg.ToString(), innerException);
        }

        #endregion
    }
}
