using Forest.VictoryConditions;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition which is goal of the game.
	/// 
	/// Victory conditions are divide into 2 rough categories.
	/// One is the goal conditions. Containing 1 or more conditions here, let player know "what to do".
	/// Another is the failure conditions. Containing 0 or more conditions here, causes game over.
	/// 
	/// Both kind of victory conditions could have OnHogeWave() methods, which are called while wave process.
	/// "Goal conditions" could return result of victory, when call IsPassed.
	/// And it can call OnEndGame() method when do post processes.
	/// If the result is pass, check "gameOverIfPass".
	/// "Failure conditions" could return result of game over, when call IsPassed.
	/// And it can call OnEndGame() method when do post processes.
	/// If the result is NOT pass, check "gameOverIfFailed".
	/// </summary>
	public abstract class VictoryCondition
	{
		// Called by GameManager when game begins.
		public virtual void OnBeginGame() { }
		// Called by GameManager when game ends.
		public virtual void OnEndGame() { }
		// Called by GameManager when wave begins.
		public virtual void OnBeginWave() { }
		// Called by GameManager when wave ends.
		public virtual void OnEndWave() { }

		/// <summary>
		/// Get bool value represent whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public abstract bool IsPassed { get; }
	}
}
