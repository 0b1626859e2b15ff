using portholeCmdlet.Results;
using System;
using System.Management.Automation;

namespace portholeCmdlet
{
#if DEBUG
    [Cmdlet(VerbsLifecycle.Register, "Porthole")]
    [OutputType(typeof(OutputProfile))]
    public class RegisterPorthole:Cmdlet
    {
        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            Console.Write("Login: ");
            var login = Console.ReadLine();

            Console.Write("Password: ");
            var accountHandler = CommandProcessor.Instance(this).AccountHandler;
            var password = accountHandler.GetPassword();

            String pw = new System.Net.NetworkCredential(String.Empty, password).Password;

            var task = accountHandler.logIn(login, pw);
            task.Wait();
            foreach (var error in task.Result)
            {
                WriteError(error);
            }

            if (accountHandler.LoginResult != null)
            {
                var output = new OutputProfile(accountHandler.LoginResult);
                WriteObject(output);
            }
        }
    }
#endif
}
