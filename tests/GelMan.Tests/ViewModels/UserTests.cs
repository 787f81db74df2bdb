using System.Linq;
using Prinetix.GelMan.ViewModels;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    [Collection("CommonApplicationData")]
    public class UserTests
    {
        [Fact]
        public void EncryptDecrypt_RoundTripsAndHidesThePassword()
        {
            string cipher = EncryptDecrypt.EncryptString("Gel pass é1", true);
            Assert.NotEqual("Gel pass é1", cipher);
            Assert.Equal("Gel pass é1", EncryptDecrypt.DecryptString(cipher, true));
            Assert.Equal("x", EncryptDecrypt.DecryptString(EncryptDecrypt.EncryptString("x", false), false));
        }

        [Fact]
        public void Login_AcceptsOnlyTheRightPasswordOfTheShippedAdmin()
        {
            using (new DataFolder())
            {
                UserSettingsViewModel vm = new UserSettingsViewModel(null);
                vm.Initialize();
                UserProfileViewModel admin = vm.UserProfiles.Single();
                Assert.Equal(UserLevel.Admin, admin.UserLevel);

                Assert.False(vm.Login(admin, "wrong"));
                Assert.True(vm.IsInvalidPassword);
                Assert.False(vm.Login(admin, ""));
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
                vm.UserPassword = "one";
                vm.UserConfirmPassword = "two";
                Assert.False(vm.CreateUser());
                vm.UserConfirmPassword = "one";
                Assert.True(vm.CreateUser());
                Assert.False(vm.CreateUser());   // the name is taken now

                ManageCustomersViewModel manage = new ManageCustomersViewModel();
                manage.Initialize();
                UserProfileViewModel ann = manage.Users.Single(u => u.UserName == "ann");
                Assert.Equal("Ann Lee", ann.FullName);
                Assert.Equal(UserLevel.User, ann.UserLevel);

                UserSettingsViewModel reset = new UserSettingsViewModel(null);
                Assert.False(reset.ResetPassword(ann, "new", "other"));
                Assert.True(reset.ResetPassword(ann, "new", "new"));

                UserSettingsViewModel login = new UserSettingsViewModel(null);
                login.Initialize();
                UserProfileViewModel stored = login.UserProfiles.Single(u => u.UserName == "ann");
                Assert.False(login.Login(stored, "one"));
                Assert.True(login.Login(stored, "new"));
                Assert.Equal(2, login.UserProfiles.Count);
            }
        }
    }
}
