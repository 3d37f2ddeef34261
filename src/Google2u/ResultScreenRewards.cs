/*
 * Registers four named cash amounts as id and value string pairs, two cells per row.
 */
namespace Google2u
{
	public class ResultScreenRewards : Google2uSheet<ResultScreenRewardsRow>
	{
		public ResultScreenRewards()
		{
			AddRows(2, c => new ResultScreenRewardsRow(c[0], c[1]),
				"cashPerPerfectStart", "500", "cashPerPerfectReaction", "100", "cashPerCard", "50", "cashPerVisual", "250");
		}
	}
}
