using CallaRa.Import.BLL;
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model.Enumeration;
using System;
using Xunit;

namespace CallaRa.Import.Tests
{
    public class BusinessManagerTests
    {
        /// <summary>
        /// 八个插件都按ApiName的成员名找到，None没有插件
        /// </summary>
        [Theory]
        [InlineData(ApiName.ForbidSendAreaImport)]
        [InlineData(ApiName.EShopSenderInfo)]
        [InlineData(ApiName.WhsSenderInfo)]
        [InlineData(ApiName.LogisticSenderInfo)]
        [InlineData(ApiName.JustRefundImport)]
        [InlineData(ApiName.RefundAndGoodsImport)]
        [InlineData(ApiName.ExchangeImport)]
        [InlineData(ApiName.GoodsWhsMatchImport)]
        public void PlugInResolvesByApiName(ApiName api)
        {
            Assert.Equal(api, BusinessManager.CreateInstance<IBusiness>(api).ApiName);
        }

        [Fact]
        public void NoneHasNoPlugIn()
        {
            Assert.Equal("未实现", Assert.Throws<Exception>(() => BusinessManager.CreateInstance<IBusiness>(ApiName.None)).Message);
        }
    }
}
