/*
 * Assembles a one-line error report from an exception plus an optional description, class, method
 * and tracked values. New starts a builder, each Set method returns a fresh copy with one field
 * changed, and Build turns the result into text, taking the method name and parameter list from a
 * StackFrame when one is given. Build also writes back to the instance: it fills a blank
 * MethodName, appends a placeholder to a blank Description and stamps Time.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace AlriRo
{   
    public class ErrorBuilder
    {               
        public string ClassName  { get; set; }
        public object[] TrackedObjects     { get; set; }
        public Exception Exception      { get; set; }
        public string Description       { get; set; } = "";
        public string MethodName        { get; set; } = "";
        public bool IsFatal             { get; set; }
        public DateTime Time            { get; set; }

        public ErrorBuilder(Exception e, bool fatal = false)
        {
            Exception = e;
            IsFatal = fatal;
        }

        public ErrorBuilder(Exception e, bool isFatal,
                            string description, string methodName,
                            string className, params object[] trackedObjects)        
        {
            Exception = e;
            IsFatal = isFatal;
            Description = description;
            MethodName = methodName;
            ClassName = className;
            TrackedObjects = trackedObjects;
        }

        public static ErrorBuilder New(Exception e, bool fatal = false)
        {
            return new ErrorBuilder(e, fatal);
        }

        public ErrorBuilder SetDescription(string description)
        {
            // The Set methods leave this instance unchanged, so the caller must chain or keep the
            // returned builder, as in ErrorBuilder.New(e).SetDescription("x").SetMethod("Load").
            return new ErrorBuilder(Exception, IsFatal, description, MethodName, ClassName, TrackedObjects);
        }

        public ErrorBuilder SetMethod(string methodName)
        {
            return new ErrorBuilder(Exception, IsFatal, Description, methodName, ClassName, TrackedObjects);
        }

        public ErrorBuilder SetClass(string className)
        {
            return new ErrorBuilder(Exception, IsFatal, Description, MethodName, className, TrackedObjects);
        }

        public ErrorBuilder SetTracked(params object[] trackedObjects)
        {
            // Passing one literal null binds to the params array itself, which leaves
            // TrackedObjects null, and Build then reports "None tracked.".
            return new ErrorBuilder(Exception, IsFatal, Description, MethodName, ClassName, trackedObjects);
        }

        public string Build(StackFrame stackFrame = null)
        {
            string argsStr = "";
            string trackedStr = "";

            if (stackFrame != null)
            {
                var methodArgs = stackFrame.GetMethod().GetParameters();

                // Only a blank MethodName is filled from the frame; inside an async method the
                // frame's method is the state machine's MoveNext, so the report shows
                // "AsyncMethod".
                if ( string.IsNullOrWhiteSpace(MethodName))                
                    MethodName = stackFrame.GetMethod().Name == "MoveNext" ? "AsyncMethod" : stackFrame.GetMethod().Name;
                

                argsStr = "";
                foreach (var arg in methodArgs)
                {
                    argsStr += " " + arg.ParameterType.Name + ":" + arg.Name;
                }
            }

            trackedStr = "";
            // Each entry becomes " value:<text> (<type>)"; for example, SetTracked(5, null) gives
            // " value:5 (Int32) value:null".
            if (TrackedObjects != null)
                foreach (var obj in TrackedObjects)
                    trackedStr += obj != null ? $" value:{obj} ({obj.GetType().Name})" : " value:null";


            if (string.IsNullOrWhiteSpace(Description))
                Description += "No description.";

            if (string.IsNullOrWhiteSpace(argsStr))
                argsStr += "None.";

            if (string.IsNullOrWhiteSpace(trackedStr))
                trackedStr += "None tracked.";

            // A frame whose parameter text mentions ErrorBuilder, such as " ErrorBuilder:e
            // String:m", has its parameters replaced by "None trackable.".
            if (argsStr.Contains("ErrorBuilder"))            
                argsStr = "None trackable.";            

            Time = DateTime.Now.ToUniversalTime();
            // Exception must be non-null here because its Message and type are read; Time is UTC
            // and is formatted in the current culture.
            return $"Description: {Description} Class: {ClassName} Method: {MethodName} Parameters: {argsStr} Tracked values: {trackedStr} Message: {Exception.Message} Type: {Exception.GetType().Name} Time: {Time}";
        }
    }
}
