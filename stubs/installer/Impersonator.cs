// Stand-in for Impersonator, the Windows helper that takes the signed-in user's token (from the
// shell's process) so InstallerOptions launches TorsaNex as that user rather than as the installer
// service. Windows tokens and WindowsIdentity.Impersonate are not usable on Mono, and installutil
// already runs as the signed-in user here: this gives the current user's identity, makes it the
// thread's principal while "impersonating", and Undo puts the previous principal back.
using System;
using System.Security.Principal;
using System.Threading;

namespace WinUI
{
    public class Impersonator
    {
        /// <summary>
        /// The identity of the user running this process.
        /// </summary>
        public Token GetToken()
        {
            return new Token(new GenericIdentity(Environment.UserName));
        }

        public class Token
        {
            public Token(IIdentity Identity)
            {
                this.Identity = Identity;
            }

            public IIdentity Identity { get; private set; }

            public ImpersonationContext Impersonate()
            {
                ImpersonationContext _Context = new ImpersonationContext(Thread.CurrentPrincipal);
                Thread.CurrentPrincipal = new GenericPrincipal(Identity, new string[0]);
                return _Context;
            }
        }

        public class ImpersonationContext
        {
            private IPrincipal _Previous;

            public ImpersonationContext(IPrincipal Previous)
            {
                _Previous = Previous;
            }

            public void Undo()
            {
                Thread.CurrentPrincipal = _Previous;
            }
        }
    }
}
