/*
 * Concrete LoginViewModel supplying overrides for its activation, forgotten-password, login,
 * registration and continue-without-login actions.
 */
using System;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
    public class DefaultLoginViewModel : LoginViewModel
    {
		public override Task ActivateExecutedAsync()
		{
			throw new NotImplementedException();
		}

		public override Task ForgotPasswordExecutedAsync()
		{
			throw new NotImplementedException();
		}

		public override Task LoginImplAsync()
		{
			throw new NotImplementedException();
		}

		public override Task RegistrationExecutedAsync()
		{
			throw new NotImplementedException();
		}

		public override Task ContinueWithoutLoginExecutedAsync()
		{
			throw new NotImplementedException();
		}
	}
}
