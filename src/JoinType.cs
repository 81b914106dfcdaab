/*
 * Ways a client can enter a game session: create, join, random join or join-or-create.
 */
#pragma warning disable
using UnityEngine;

internal enum JoinType
{
    CreateGame = 0,
    JoinGame = 1,
    JoinRandomGame = 2,
    JoinOrCreateOnDemand = 3
}
