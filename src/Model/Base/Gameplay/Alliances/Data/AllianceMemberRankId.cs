namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    // zero - min rank
    // high number <=> low rank
    // rank is defined by gaps between numbers. while it more than 1 it's possible to insert another rank

    /// <summary>
    /// Particular server may ignore some ranks by setting permission to -1
    ///  (means no any permissions)
    /// </summary>
    public enum AllianceMemberRankId
    {
        /// <summary>
        /// A lower number means a higher rank, so comparisons run backwards. For example, Deputy at
        /// 20 outranks Elite at 40. Keep gaps between the values so that new ranks can be inserted.
        /// </summary>
        Leader = 10,
        Deputy = 20,
        Procurator = 30,
        Elite = 40,
        Diplomat = 45,
        Attacker = 50,
        Intelligence = 55,
        Defender = 60,
        Staff = 70,
        Recruit = 80,
        Trainee = 90, // new member requested to join Alliance but not yet invited;

        /// <summary>
        /// At 1000, this is far below every real rank. Any member check such as rank less than
        /// Invited excludes pending users.
        /// </summary>
        Invited = 1000 // invited member + new member accepted but not yet confirmed

        // any rank may be reated server side to configure client
    }
}
