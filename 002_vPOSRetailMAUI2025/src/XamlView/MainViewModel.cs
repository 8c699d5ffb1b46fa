/*
 * Holds the sale screen's line items. SaleItem carries product, price and quantity with a subtotal
 * worked out on each read. MainViewModel exposes the items as an observable collection, fills it
 * with sample rows when constructed, and appends blank rows through a generated command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace vPOSRetailMAUI2025.XamlView
{
    /// <summary>
    /// 銷售商品項
    /// </summary>
    public class SaleItem
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ProductId { get; set; } = string.Empty;
        /// <summary>
        /// 商品名稱
        /// </summary>
        public string ProductName { get; set; } = "新商品";
        /// <summary>
        /// 單價
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 數量
        /// </summary>
        public int Qty { get; set; }
        /// <summary>
        /// 小計
        /// </summary>
        public decimal SubTotal => Price * Qty;
    }
    /// <summary>
    /// 交易頁模型
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// 商品列表
        /// </summary>
        public ObservableCollection<SaleItem> DisplayItems { get; set; } = new();


        /// <summary>
        /// Each of the ten loop passes adds the same three products, so the list starts with 30
        /// rows and repeated ProductIds are not merged.
        /// </summary>
        public MainViewModel()
        {
            //測試商品
            for (int i = 0; i < 10; i++)
            {
                DisplayItems.Add(new SaleItem { ProductId = "P001", ProductName = "T-shirt", Price = 250, Qty = 1 });
                // SubTotal for this row reads 400 × 3 = 1200.
                DisplayItems.Add(new SaleItem { ProductId = "P002", ProductName = "Jeans", Price = 400, Qty = 3 });
                DisplayItems.Add(new SaleItem { ProductId = "P003", ProductName = "Shoes", Price = 600, Qty = 1 });
            }
        }
        /// <summary>
        /// 新增商品按下
        /// </summary>
        [RelayCommand()]
        public void OnAddTestItem()
        {
            // A default SaleItem has an empty ProductId, the name 新商品, price 0 and quantity 0, so
            // its subtotal is 0.
            DisplayItems.Add(new SaleItem());
        }
    }
}
