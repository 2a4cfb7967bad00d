/*
 * Holds the outcome of a conversion as a ConversionResult status, a text description and an
 * optional exception.
 */
using System;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 转换结果
    /// </summary>
    public class OfficeToXpsConversionResult
    {
        /// <summary>
        /// 转换结果
        /// </summary>
        public ConversionResult Result { get; set; }
        /// <summary>
        /// 转换描述
        /// </summary>
        public string ResultText { get; set; }
        /// <summary>
        /// 转换错误信息
        /// </summary>
        public Exception ResultError { get; set; }
        public OfficeToXpsConversionResult()
        {
            // A result built without arguments reports UnexpectedError with empty text and no
            // exception, so an outcome reads as anything else only when it is set explicitly.
            Result = ConversionResult.UnexpectedError;
            ResultText = string.Empty;
        }
        /// <summary>
        /// Each constructor chains to the previous one and sets one more field, so any field left
        /// unset keeps the defaults above.
        /// </summary>
        public OfficeToXpsConversionResult(ConversionResult result) : this()
        {
            Result = result;
        }
        public OfficeToXpsConversionResult(ConversionResult result, string resultText) : this(result)
        {
            ResultText = resultText;
        }
        public OfficeToXpsConversionResult(ConversionResult result, string resultText, Exception exc) : this(result, resultText)
        {
            ResultError = exc;
        }
    }
}
