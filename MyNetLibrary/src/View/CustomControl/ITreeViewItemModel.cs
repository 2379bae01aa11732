using System.Collections.Generic;
using System.ComponentModel;

namespace MyNetLibrary.View.CustomControl
{
    /// <summary>
    /// ItreeViewItemModelイアンタフェース
    /// </summary>
    public interface ITreeViewItemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// SelectedValuePath プロパティ
        /// </summary>
        string SelectedValuePath { get; }

        /// <summary>
        /// DisplayValuePath プロパティ
        /// </summary>
        string DisplayValuePath { get; }

        /// <summary>
        /// IsExpanded プロパティ
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// IsSelected プロパティ
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// TreeView取得
        /// </summary>
        /// <returns></returns>
        IEnumerable<ITreeViewItemModel> GetHierarchy();

        /// <summary>
        /// 子ノード取得
        /// </summary>
        /// <returns></returns>
        IEnumerable<ITreeViewItemModel> GetChildren();
    }
}
