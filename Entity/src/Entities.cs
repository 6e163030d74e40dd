/*
 * Serializable order data: an Order holds header fields plus an OrderLines collection of OrderLine
 * items, and the enums name the columns and tables they map to.
 */
namespace Entity
{
	using System;
	using System.Collections;
	
	public enum OrderColumns { Id, CustomerId, OrderDate }
 
	public enum OrderLineColumns { OrderId, ProductId, PriceForEach, NoOfItems, Comment }

	public enum OrderTables { Orders, OrderLines }

	[Serializable]
	public class OrderLine
	{
		public decimal PriceForEach;
		public int NoOfItems;		// No of items ordered
		public int ProductId;
		public string Comment;		// Freetext
	}

	[Serializable]
	public class Order
	{
		public int Id;
		public int CustomerId;
		public DateTime OrderDate;
		/// <summary>
		/// Initialized inline so every new Order starts with an empty, non-null collection ready
		/// for Add.
		/// </summary>
		public OrderLines Lines = new OrderLines();
	}
	
	[Serializable]
	public class OrderLines : CollectionBase
	{
		public void Add(OrderLine l)
		{
			InnerList.Add(l);
		}
	}
}
