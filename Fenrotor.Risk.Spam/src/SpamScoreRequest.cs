/*
 * Carries the token and client address passed to a provider's spam scoring call.
 */
using System;

namespace Fenrotor.Risk.Spam
{
    [Serializable]
    public class SpamScoreRequest
    {
        public string Token { get; set; }

        public string UserHostAddress { get; set; }
  
    }
}
