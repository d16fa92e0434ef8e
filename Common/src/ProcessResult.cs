/*
 * Carries an operation's outcome: a success flag, a message, an untyped Result, and ResultType so
 * callers can cast Result back.
 */
using System;

namespace Common
{
   public class ProcessResult 
   {
      public ProcessResult()
      {

      }
      public ProcessResult(bool success, string message = "")
      {
         this.Success = success;
         this.Message = message;
      }
      public bool Success { get; set; }
      public object Result { get; set; }
      public Type ResultType { get; set; }
      public string Message { get; set; }
   }
}
