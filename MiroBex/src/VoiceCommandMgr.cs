/*
 * Collects help command strings for a page and tags the page's StyleId with one of two prefixes,
 * depending on whether numbers are shown. UpdateShowHelp sorts the list and broadcasts
 * "VoiceCommand", after which subscribers can read the list through GetCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Vclient;

using Xamarin.Forms;


namespace MiroBex
{
    public class VoiceCommandMgr
    {
        // prefix for tags
        public const string WML_YESNUMBER = "hf_yes_number";
        public const string WML_NONUMBER = "hf_no_number";

        /// <summary>
        /// Duplicates are allowed, and nothing is removed except by Clear.
        /// </summary>
        private List<string> _cmds = new List<string>();

        public VoiceCommandMgr(Page page, bool showNumbers = false)
        {
            if (page != null)
            { 
                if (showNumbers)
                {
                    page.StyleId = WML_YESNUMBER;
                }
                else
                {
                    page.StyleId = WML_NONUMBER;

                }
            }
        }

        public void Clear()
        {
            _cmds.Clear();
        }

        public void AddHelpCmd(string cmd)
        {
            _cmds.Add(cmd);
        }

        public string[] GetCommands()
        {
            return _cmds.ToArray();
        }

        public void UpdateShowHelp()
        {
            // Sorts in place with the default string comparer, so GetCommands returns them in that
            // order afterwards.
            _cmds.Sort();
            MessagingCenter.Send<VoiceCommandMgr>(this, "VoiceCommand");
        }

        public static string buildCmdNoNumber(string voiceCmd)
        {
            // For example, "Next" becomes "hf_no_number|Next".
            return WML_NONUMBER + "|" + voiceCmd;
        }


    }


}//namespace MiroBex
