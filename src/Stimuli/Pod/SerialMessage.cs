/*
 * Models text bound for the pod as either one line or several, each paired with an optional prompt
 * string. Callers can ask for the text whole through GetMessage or line by line through
 * GetMessages. The base class only stores the prompt and leaves the text to the subclasses.
 */
using System;
using System.Collections.Generic;

namespace Stimuli.Pod
{
    /// <summary>
    /// Wraps the different kinds of messages that we might want to send to the Pod.
    /// </summary>
    public abstract class SerialMessage
    {
        private readonly string messagePrompt;

        public SerialMessage(string messagePrompt)
        {
            this.messagePrompt = messagePrompt;
        }

        /// <summary>
        /// Only a null prompt reads as absent.
        /// </summary>
        public bool HasPrompt => messagePrompt != null;

        public string GetMessagePrompt()
        {
            return messagePrompt;
        }

        public abstract String GetMessage();
        public abstract String[] GetMessages();
    }

    public class SimpleSerialMessage : SerialMessage
    {
        private readonly string message;

        public SimpleSerialMessage(string message, string messagePrompt) : base(messagePrompt)
        {
            this.message = message;
        }

        public override string GetMessage()
        {
            return message;
        }

        public override string[] GetMessages()
        {
            // Builds a new one-element array on each call.
            return new string[1] { message };
        }
    }

    public class MultiLineSerialMessage : SerialMessage
    {
        private readonly string[] messages;

        public int Length => messages.Length;
        public string this[int i] => messages[i];

        public MultiLineSerialMessage(List<string> messages, string messagePrompt) : base(messagePrompt)
        {
            // ToArray copies the list, so later edits to the caller's list don't reach this
            // message.
            this.messages = messages.ToArray();
        }

        public override string GetMessage()
        {
            // Can't differentiate between carriage return and newline, so we guess new line.
            return string.Join("\n", messages);
        }

        public override string[] GetMessages()
        {
            // Returns the stored array itself, unlike the simple message, which builds a fresh
            // array.
            return messages;
        }
    }
}
