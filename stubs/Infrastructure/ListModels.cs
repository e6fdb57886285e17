// Stands in for outside code: the host's list models (BellaLin.Quavovio3.Infrastructure.Models).
namespace BellaLin.Quavovio3.Infrastructure.Models;

public class PlayerListModel : List<PlayerModel>
{
    public PlayerListModel() { }
    public PlayerListModel(IEnumerable<PlayerModel> items) : base(items) { }
}

public class ParticipationsListModel : List<ParticipationModel>
{
    public ParticipationsListModel() { }
    public ParticipationsListModel(IEnumerable<ParticipationModel> items) : base(items) { }
}

public class ParticipantListModel : List<ParticipantModel>
{
    public ParticipantListModel() { }
    public ParticipantListModel(IEnumerable<ParticipantModel> items) : base(items) { }
}

public class SessionListModel : List<SessionModel>
{
    public SessionListModel() { }
    public SessionListModel(IEnumerable<SessionModel> items) : base(items) { }
}

public class SectionListModel : List<SectionModel>
{
    public SectionListModel() { }
    public SectionListModel(IEnumerable<SectionModel> items) : base(items) { }
}

public class BridgeTableListModel : List<BridgeTableModel>
{
    public BridgeTableListModel() { }
    public BridgeTableListModel(IEnumerable<BridgeTableModel> items) : base(items) { }
}

public class QuavovioListModel : List<QuavovioModel>
{
    public QuavovioListModel() { }
    public QuavovioListModel(IEnumerable<QuavovioModel> items) : base(items) { }
}

public class RoundListModel : List<RoundModel>
{
    public RoundListModel() { }
    public RoundListModel(IEnumerable<RoundModel> items) : base(items) { }
}

public class MovementListModel : List<MovementModel>
{
    public MovementListModel() { }
    public MovementListModel(IEnumerable<MovementModel> items) : base(items) { }
}

public class HandRecordListModel : List<HandRecordModel>
{
    public HandRecordListModel() { }
    public HandRecordListModel(IEnumerable<HandRecordModel> items) : base(items) { }
}

public class ScoringGroupListModel : List<ScoringGroupModel>
{
    public ScoringGroupListModel() { }
    public ScoringGroupListModel(IEnumerable<ScoringGroupModel> items) : base(items) { }
}
