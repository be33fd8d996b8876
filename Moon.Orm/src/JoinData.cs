/*
 * Holds a pair of objects in settable Left and Right properties; both types must have
 * parameterless constructors.
 */
namespace Moon.Orm
{
	public class JoinData<LeftT, RightT> where LeftT : new() where RightT : new()
	{
		private LeftT left;

		private RightT right;

		public LeftT Left
		{
			get
			{
				return  this.left; 
			}
			set
			{
				this.left = value; 
			}
		}

		public RightT Right
		{
			get
			{
				return  this.right; 
			}
			set
			{
				this.right = value; 
			}
		}
	}
}
