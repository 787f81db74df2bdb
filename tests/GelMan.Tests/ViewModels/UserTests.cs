/*
 * Tests user accounts through two view models that share one store. UserSettingsViewModel handles
 * login, account creation, password reset and the logged-in user's own settings, and
 * ManageCustomersViewModel handles the user list and its create-user form. Most tests change the
 * store through one instance and then check the result through a new instance after Initialize, so
 * they test what was written rather than what stayed in memory. The store starts with a single
 * admin account, which several tests log into.
 */
using System.IO;
using System.Linq;
using Prinetix.GelMan.ViewModels;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    [Collection("CommonApplicationData")]
    public class UserTests
    {
        [Fact]
        public void Login_AcceptsOnlyTheRightPasswordOfTheShippedAdmin()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                UserProfileViewModel admin = vm.UserProfiles.Single();
                Assert.Equal(UserLevel.Admin, admin.UserLevel);

                // A wrong password returns false, sets IsInvalidPassword and leaves CurrentUser
                // unset; the right password below clears the flag and sets CurrentUser to the very
                // profile passed in.
                Assert.False(vm.Login(admin, "wrong"));
                Assert.True(vm.IsInvalidPassword);
                Assert.Null(vm.CurrentUser);

                Assert.True(vm.Login(admin, "admin"));
                Assert.False(vm.IsInvalidPassword);
                Assert.Same(admin, vm.CurrentUser);
            }
        }

        [Fact]
        public void CreateUserAndResetPassword_ArePersistedInTheStore()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                vm.Username = "ann";
                vm.UserFullName = "Ann Lee";
                vm.UserPassword = "pass-one";
                vm.UserConfirmPassword = "two";
                // A confirmation that differs from the password is refused without writing the
                // user, since the same name succeeds next.
                Assert.False(vm.CreateUser());
                vm.UserConfirmPassword = "pass-one";
                Assert.True(vm.CreateUser());
                Assert.False(vm.CreateUser());   // the name is taken now
                // The store file must not hold the password as plain text, even though login still
                // checks against it later.
                Assert.DoesNotContain("pass-one", File.ReadAllText(UserSettingsViewModel.UserStorePath));

                ManageCustomersViewModel manage = new ManageCustomersViewModel();
                manage.Initialize();
                UserProfileViewModel ann = manage.Users.Single(u => u.UserName == "ann");
                Assert.Equal("Ann Lee", ann.FullName);
                // A user created this way gets the plain User level.
                Assert.Equal(UserLevel.User, ann.UserLevel);

                UserSettingsViewModel reset = new UserSettingsViewModel(null);
                // ResetPassword needs no Initialize or login on its instance, and it refuses a new
                // password that differs from its confirmation.
                Assert.False(reset.ResetPassword(ann, "new", "other"));
                Assert.True(reset.ResetPassword(ann, "new", "new"));

                UserSettingsViewModel login = new UserSettingsViewModel(null);
                login.Initialize();
                UserProfileViewModel stored = login.UserProfiles.Single(u => u.UserName == "ann");
                Assert.False(login.Login(stored, "pass-one"));
                Assert.True(login.Login(stored, "new"));
                // Two profiles: the shipped admin and ann.
                Assert.Equal(2, login.UserProfiles.Count);
            }
        }

        [Fact]
        public void UserCreatedInTheFormShowsInTheUserList()
        {
            using (new DataFolder())
            {
                // The user list and the create-user form are two views, each with its own view model.
                ManageCustomersViewModel list = new ManageCustomersViewModel();
                list.Initialize();
                ManageCustomersViewModel form = new ManageCustomersViewModel();
                form.Initialize();
                form.UserName = "bob";
                form.Permission = UserLevel.Admin;
                // Both instances were initialized before the create, so the list shows the new
                // user without being reloaded.
                form.CreateUserCommand.Execute(null);
                Assert.Single(list.Users);   // no password: refused
                form.Password = "pw";
                form.CreateUserCommand.Execute(null);
                Assert.Equal(UserLevel.Admin, list.Users.Single(u => u.UserName == "bob").UserLevel);
                // A successful create clears the form's user name.
                Assert.Equal(string.Empty, form.UserName);
            }
        }

        [Fact]
        public void AppliedSettingsAutoSaveAndOwnPasswordReset_OutliveTheLogout()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                Assert.True(vm.Login(vm.UserProfiles.Single(), "admin"));
                vm.Username = "admin";
                vm.UserEmail = "lab@example.org";
                vm.ApplySettingsCommand.Execute(null);   // an empty password keeps the password
                vm.DisableAutoSaveCommand.Execute(null);
                // The label names the next action: auto save is now on, as the reload below
                // confirms.
                Assert.Equal("Disable Auto Save", vm.AutoSaveButtonLabel);

                // The password is reset on the admin's row of the user list, then the admin logs out.
                ManageCustomersViewModel manage = new ManageCustomersViewModel();
                manage.Initialize();
                Assert.True(vm.ResetPassword(manage.Users.Single(), "new", "new"));
                vm.Logout();

                // A fresh instance reads only the store, so the email, the auto save setting and
                // the new password must all have been written by the time of the logout.
                UserSettingsViewModel next = new UserSettingsViewModel(null);
                next.Initialize();
                UserProfileViewModel admin = next.UserProfiles.Single();
                Assert.Equal("lab@example.org", admin.Email);
                Assert.True(admin.IsAutoSaveEnabled);
                Assert.True(next.Login(admin, "new"));
            }
        }

        [Fact]
        public void ApplySettingsAndAutoSave_WriteIntoTheLoggedInUserNotTheNamedOne()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel admin = new UserSettingsViewModel(null);
                admin.Initialize();
                admin.Username = "ann";
                admin.UserPassword = admin.UserConfirmPassword = "ann-pw";
                Assert.True(admin.CreateUser());

                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                Assert.True(vm.Login(vm.UserProfiles.Single(u => u.UserName == "ann"), "ann-pw"));
                // The typed name differs from the logged-in user, and the test expects it to be
                // ignored when choosing which account to update.
                vm.Username = "admin";   // typed into the User Name box
                vm.UserPassword = vm.UserConfirmPassword = "taken";
                Assert.True(vm.ApplySettings());
                // Turns auto save on for the logged-in user, whose new account starts with it off.
                vm.ToggleAutoSave();

                UserSettingsViewModel next = new UserSettingsViewModel(null);
                next.Initialize();
                // The admin account keeps its own password and auto save setting, while ann gets
                // both changes.
                Assert.False(next.Login(next.UserProfiles.Single(u => u.UserName == "admin"), "taken"));
                Assert.False(next.UserProfiles.Single(u => u.UserName == "admin").IsAutoSaveEnabled);
                Assert.True(next.UserProfiles.Single(u => u.UserName == "ann").IsAutoSaveEnabled);
                Assert.True(next.Login(next.UserProfiles.Single(u => u.UserName == "ann"), "taken"));
            }
        }

        [Fact]
        public void OwnPasswordReset_IsNotUndoneByApplySettings()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                Assert.True(vm.Login(vm.UserProfiles.Single(), "admin"));
                vm.Username = "admin";
                // The form still holds the old password when the reset runs, so ApplySettings must
                // not write that old value back over the new one.
                vm.UserPassword = vm.UserConfirmPassword = "admin";   // the form shows the stored password

                ManageCustomersViewModel manage = new ManageCustomersViewModel();
                manage.Initialize();
                Assert.True(vm.ResetPassword(manage.Users.Single(), "new", "new"));
                Assert.True(vm.ApplySettings());

                UserSettingsViewModel next = new UserSettingsViewModel(null);
                next.Initialize();
                Assert.True(next.Login(next.UserProfiles.Single(), "new"));
            }
        }
    }
}
