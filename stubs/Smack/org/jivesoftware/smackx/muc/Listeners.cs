// Stand-in for Smack's multi-user chat listener interfaces (org.jivesoftware.smackx.muc): invitations, declined
// invitations, occupants' status changes and subject changes (XEP-0045).
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.muc
{
    public interface InvitationListener
    {
        void invitationReceived(Connection connection, string room, string inviter, string reason, string password, Message message);
    }

    public interface InvitationRejectionListener
    {
        void invitationDeclined(string invitee, string reason);
    }

    public interface SubjectUpdatedListener
    {
        void subjectUpdated(string subject, string from);
    }

    public interface ParticipantStatusListener
    {
        void joined(string participant);

        void left(string participant);

        void kicked(string participant, string actor, string reason);

        void banned(string participant, string actor, string reason);

        void nicknameChanged(string participant, string newNickname);

        void voiceGranted(string participant);

        void voiceRevoked(string participant);

        void membershipGranted(string participant);

        void membershipRevoked(string participant);

        void moderatorGranted(string participant);

        void moderatorRevoked(string participant);

        void ownershipGranted(string participant);

        void ownershipRevoked(string participant);

        void adminGranted(string participant);

        void adminRevoked(string participant);
    }
}
