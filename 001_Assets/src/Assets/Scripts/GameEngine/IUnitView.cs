using UnityEngine;

namespace Forest
{
    /// <summary>
    /// ユニットの見た目. モデル (<see cref="Unit"/>) から演出を指示される.
    /// </summary>
    public interface IUnitView
    {
        Transform Transform { get; }

        bool IsAttacking { get; }

        ConditionKind? CurrentCondition { get; }

        void Attack(AttackProperty attackProp);

        void BuildTrap();

        void ExtraAttack(AttackProperty attackProp);

        void Damage(Unit attacker, AttackProperty attackProp, int damage, int prevHp);

        void Heal(Unit healer, AttackProperty attackProp, int point, int prevHp);

        void OnAddCondition(ConditionKind kind);

        void OnRemoveCondition(ConditionMask mask);

        void StopConditionEffects();

        void PlayVictoryAnim();

        void OnExtraAttackFinished();

        void Cleanup();

        Vector3 GetFootPosition();

        Vector3 GetHeadPosition();

        Vector3 GetCenterPosition();

        Vector3 GetFrontPosition(float distance = 12.8f);
    }
}
