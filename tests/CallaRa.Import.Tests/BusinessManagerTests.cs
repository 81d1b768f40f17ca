/*
 * Checks that BusinessManager.CreateInstance resolves an IBusiness plug-in for each of the eight
 * ApiName members in PlugIns, and that ApiName.None throws an Exception with the message 未实现.
 * PlugIns wraps each member in an object array, the row shape MemberData needs; ImportJobTests
 * reuses the list.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model.Enumeration;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    public class BusinessManagerTests
    {
        /// <summary>
        /// 有插件的ApiName成员
        /// </summary>
        public static readonly IEnumerable<object[]> PlugIns = new[]
        {
            ApiName.ForbidSendAreaImport, ApiName.EShopSenderInfo, ApiName.WhsSenderInfo, ApiName.LogisticSenderInfo,
            ApiName.JustRefundImport, ApiName.RefundAndGoodsImport, ApiName.ExchangeImport, ApiName.GoodsWhsMatchImport
        }.Select(x => new object[] { x });

        /// <summary>
        /// 八个插件都按ApiName的成员名找到，None没有插件
        /// </summary>
        [Theory]
        [MemberData(nameof(PlugIns))]
        public void PlugInResolvesByApiName(ApiName api)
        {
            // The returned plug-in must report the same ApiName it was resolved by.
            Assert.Equal(api, BusinessManager.CreateInstance<IBusiness>(api).ApiName);
        }

        [Fact]
        public void NoneHasNoPlugIn()
        {
            Assert.Equal("未实现", Assert.Throws<Exception>(() => BusinessManager.CreateInstance<IBusiness>(ApiName.None)).Message);
        }
    }
}
