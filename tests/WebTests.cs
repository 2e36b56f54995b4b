using System;
using CYRINO.CORE.BLL;
using Xunit;

namespace CYRINO.CORE.Tests
{
    public class WebTests
    {
        [Fact]
        public void Smoke()
        {
            var web = new WebHost("bob", Guid.NewGuid());
            Assert.Equal("bob|LinkWeb", web.Run(() => LTBaseWebBLL.GetUserName() + "|" + LTBaseWebBLL.GetApplicationName()));
        }
    }
}
