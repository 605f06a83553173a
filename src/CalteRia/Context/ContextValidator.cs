/*
 * Checks conditions and reports each failure to an IContextValidateLog. CheckCondition passes a
 * failure first to HandleAssert and then to AddMessage, using call level 2 unless one is given,
 * and returns the condition so callers can branch on it. The static helpers describe the source
 * object and read a file and line from a stack trace. Log must be set, through the constructor or
 * the property, before any check fails.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace CalteRia.Context
{
    public class ContextValidator
    {
        public IContextValidateLog Log { get; set; }

        public ContextValidator()
        {
        }

        public ContextValidator(IContextValidateLog log)
        {
            Log = log;
            // The log is cleared only when attached here; assigning the Log property leaves its
            // messages in place.
            log.ClearMessages();
        }

        /// <summary>
        /// Game objects give their name and id, cutscene actions give their type and UI text, and
        /// cutscene casts give their name. Anything else gives its type name, so the source must
        /// not be null.
        /// </summary>
        public static string GetObjectSummary(object sourceObject)
        {
            if (sourceObject is GameObject2d gameObject2d)
            {
                return gameObject2d.Name + "(" + gameObject2d.Id + ")";
            }

            if (sourceObject is Cutscenes.CutsceneAction action)
            {
                return sourceObject.GetType().Name + " (\"" + action.UIDisplay + "\")";
            }

            if (sourceObject is Cutscenes.CutsceneCast cutsceneCast)
            {
                return cutsceneCast.Name;
            }

            return sourceObject.GetType().Name;
        }

        public static StackFrame GetStackFrame(StackTrace stackTrace, int callLevel)
        {
            // A level past the last frame returns null instead of throwing.
            if (stackTrace == null || callLevel >= stackTrace.FrameCount)
            {
                return null;
            }

            return stackTrace.GetFrame(callLevel);
        }

        public static string GetLineInfo(StackTrace stackTrace, int callLevel)
        {
            StackFrame stackFrame = GetStackFrame(stackTrace, callLevel);
            if (stackFrame == null)
            {
                return "???";
            }

            // A frame without file info renders as "???(0)", since GetFileLineNumber returns 0
            // when no line is available.
            string arg = (string.IsNullOrEmpty(stackFrame.GetFileName()) ? "???" : stackFrame.GetFileName());

            return arg + "(" + stackFrame.GetFileLineNumber() + ")";
        }

        public bool CheckCondition(bool condition, ContextValidateLogSeverity severity, string message, object sourceObject, int? callLevel = null)
        {
            if (!condition)
            {
                Log.HandleAssert(condition, message);
                // With DebugContextValidateLog, frame 0 of its stack trace is AddMessage and frame
                // 1 is CheckCondition, so level 2 points at the code that called CheckCondition.
                Log.AddMessage(severity, message, sourceObject, callLevel ?? 2);
            }

            return condition;
        }

        public bool CheckCondition(bool condition, ContextValidateLogSeverity severity, Func<string> messageFunc, object sourceObject, int? callLevel = null)
        {
            if (!condition)
            {
                // The delegate is invoked only on failure, so the message is built only when it
                // will be logged.
                string message = messageFunc();

                Log.HandleAssert(condition, message);
                Log.AddMessage(severity, message, sourceObject, callLevel ?? 2);
            }

            return condition;
        }
    }

}
