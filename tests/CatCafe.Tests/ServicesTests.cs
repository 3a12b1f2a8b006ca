using CatCafe.Managers;
using Xunit;

namespace CatCafe.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void FacebookLoginStartsTheSdkThenReusesTheLocalSession()
        {
            var facebook = new FacebookManager();
            string user = null, token = null;
            bool refused = false;
            facebook.Login((u, t) => { user = u; token = t; }, () => refused = true, () => refused = true);

            Assert.False(refused);
            Assert.True(facebook.IsLoggedIn);
            Assert.False(string.IsNullOrEmpty(user));
            Assert.False(string.IsNullOrEmpty(token));
            Assert.NotNull(facebook.ProfileName);

            string again = null;
            facebook.Login((u, t) => again = t, null, null);
            Assert.Equal(token, again);

            facebook.Logout();
            Assert.False(facebook.IsLoggedIn);
            Assert.Null(facebook.ProfileName);
        }

        [Fact]
        public void StoragePermissionIsGrantedToItsLatestRequest()
        {
            var permissions = new PermissionManager();
            Assert.False(permissions.IsStoragePermissionGranted());

            PermissionStatus first = PermissionStatus.Unknown, second = PermissionStatus.Unknown;
            permissions.RequestStoragePermission(s => first = s);
            permissions.RequestStoragePermission(s => second = s);

            Assert.Equal(PermissionStatus.Granted, first);
            Assert.Equal(PermissionStatus.Granted, second);
            Assert.True(permissions.IsStoragePermissionGranted());
        }
    }
}
