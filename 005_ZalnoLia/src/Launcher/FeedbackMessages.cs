/*
 * Turns a word of detection flag bits into the single user message that matters most, and gives
 * the resource key for any message. The mapping tests set bits in a fixed priority order, so one
 * problem hides those below it. Each Messages value carries its key in a Description attribute.
 * GetEnumDescription reads that attribute by reflection, and callers presumably use the key to
 * fetch the localized text.
 */
using System;
using System.Reflection;

namespace Launcher
{
    public class FeedbackMessages
    {

        /// <summary>
        /// Each value is a single bit, so several can be set in one word; TOO_FAR, SUNLIGHT and
        /// IR_CLOTHING are never tested below, so a word with only those bits maps to GoodToGo.
        /// </summary>
        private enum PsyFeedbackFlag : int
        {
            PSY_FEEDBACK_FLAG_BACKLIT = 0x0001,
            PSY_FEEDBACK_FLAG_ILL_LIT = 0x0002,
            PSY_FEEDBACK_FLAG_TOO_CLOSE = 0x0004,
            PSY_FEEDBACK_FLAG_TOO_FAR = 0x0008,
            PSY_FEEDBACK_FLAG_NO_USER = 0x0010,
            PSY_FEEDBACK_FLAG_LBO = 0x0020,
            PSY_FEEDBACK_FLAG_TOP_BOUND = 0x0040,
            PSY_FEEDBACK_FLAG_SUNLIGHT = 0x0080,
            PSY_FEEDBACK_FLAG_IR_CLOTHING = 0x0100
        }

        /// <summary>
        /// The Description strings are resource keys, not display text; Connecting is never
        /// produced by GetFeedbackEnumFromFeedbackMessage.
        /// </summary>
        public enum Messages
        {
            [System.ComponentModel.Description("FeedbackMessages0")]
            NoUser = 0,

            [System.ComponentModel.Description("FeedbackMessages1")]
            UserTooClose,

            [System.ComponentModel.Description("FeedbackMessages2")]
            TiltUp,

            [System.ComponentModel.Description("FeedbackMessages3")]
            LowLighting,

            [System.ComponentModel.Description("FeedbackMessages4")]
            BacklightDetected,

            [System.ComponentModel.Description("FeedbackMessages5")]
            ObstructingObject,

            [System.ComponentModel.Description("ConnectedText")]
            GoodToGo,

            [System.ComponentModel.Description("ConnectingText")]
            Connecting,
        };

        /// <summary>
        /// The first set flag in the order NO_USER, TOO_CLOSE, TOP_BOUND, ILL_LIT, BACKLIT, LBO
        /// wins; for example 0x0006 (ILL_LIT and TOO_CLOSE) tests 0x0004 first and gives
        /// UserTooClose, while 0 gives GoodToGo.
        /// </summary>
        public static Messages GetFeedbackEnumFromFeedbackMessage(int flags)
        {
            // Every branch below overwrites this value.
            Messages fm = Messages.NoUser; //default
            if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_NO_USER) != 0)
            {
                fm = Messages.NoUser; //"No user detected"
            }
            else if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_TOO_CLOSE) != 0)
            {
                fm = Messages.UserTooClose; //"The user is too close to the screen"
            }
            else if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_TOP_BOUND) != 0)
            {
                fm = Messages.TiltUp; //Tilt the screen up
            }
            else if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_ILL_LIT) != 0)
            {
                fm = Messages.LowLighting; //"The user appears to be too dark in the frame"
            }
            else if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_BACKLIT) != 0)
            {
                fm = Messages.BacklightDetected; //"Backlighting detected"
            }
            else if ((flags & (int)PsyFeedbackFlag.PSY_FEEDBACK_FLAG_LBO) != 0)
            {
                fm = Messages.ObstructingObject; //Something is in front of the camera
            }
            else
            {
                fm = Messages.GoodToGo; //"Good to go..."
            }
            return fm;
        }

        public static string GetEnumDescription(Enum value)
        { 
           // The field is found by the member name that ToString returns, so value should equal a
           // named member of its enum.
           FieldInfo fi = value.GetType().GetField(value.ToString());
           System.ComponentModel.DescriptionAttribute[] attributes =
         (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
             typeof(System.ComponentModel.DescriptionAttribute), false);
           // Falls back to the member name when no Description attribute is present.
           if (attributes != null && attributes.Length > 0) return attributes[0].Description; else return value.ToString();
        }

    }



}
