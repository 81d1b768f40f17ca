/*
 * Checks two rules of EnumDescription. Every ApiName member except None and the five local
 * operations must have a caption naming a QqdImportMethod member. Also, a list sorted by display
 * text must not change the declaration order that a later unsorted call returns.
 */
using CallaRa.Import.Model.Enumeration;
using System;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    public class EnumPairTests
    {
        /// <summary>
        /// 每个有接口名的ApiName成员都对应同名的QqdImportMethod成员，本地操作没有接口名
        /// </summary>
        [Fact]
        public void EveryImportApiNamePairsWithItsMethod()
        {
            var local = new[] { ApiName.GetVersion, ApiName.LoadTpl, ApiName.SelectFile, ApiName.DownTpl, ApiName.BatchExport };
            foreach (ApiName api in Enum.GetValues(typeof(ApiName)).Cast<ApiName>().Where(x => x != ApiName.None))
            {
                string caption = EnumDescription.GetFieldCaption(api);
                if (local.Contains(api))
                {
                    Assert.Equal(string.Empty, caption);
                    continue;
                }
                QqdImportMethod method;
                // Enum.TryParse also accepts numeric strings, so the ToString check below confirms
                // the caption is a member name: a caption of "3" would parse, but ToString would
                // then give a name, not "3".
                Assert.True(Enum.TryParse(caption, out method), api + " -> " + caption);
                Assert.Equal(caption, method.ToString());
            }
        }

        /// <summary>
        /// 按显示文本排序取得的列表不改变默认（声明）顺序
        /// </summary>
        [Fact]
        public void ASortedListLeavesTheDefaultOrder()
        {
            var declared = EnumDescription.GetAllFields(typeof(ApiName)).Select(x => x.FieldName).ToArray();
            var byText = EnumDescription.GetAllFields(typeof(ApiName), SortType.DisplayText).Select(x => x.EnumDisplayText).ToArray();
            // The sorted list must be in current-culture order of the display text.
            Assert.Equal(byText.OrderBy(x => x, StringComparer.CurrentCulture), byText);
            // A second call without a sort type must still return declaration order, so sorting
            // for one call does not carry over into the next.
            Assert.Equal(declared, EnumDescription.GetAllFields(typeof(ApiName)).Select(x => x.FieldName));
        }
    }
}
