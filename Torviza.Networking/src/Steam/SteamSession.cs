/*
 * Binds a network session to a Steam lobby through SteamLobbyHelper. Creating the session id
 * creates a lobby, and initialization subscribes to lobby events, registers this object with
 * SteamService as its P2P handler and connects members already in the lobby. Lobby events become
 * session calls: joins connect a member, leaves and disconnects close P2P and disconnect the
 * member, owner changes set the host, and a kick aimed at the local user ends the session.
 * Destruction closes P2P with the members, leaves the lobby and removes the same subscriptions, so
 * it must pair with InitializeAsync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Unity.Services.Analytics;

namespace Torviza.Networking.Steam
	{
	/// <summary>
	/// Implementing ISteamP2PHandler lets SteamService pass incoming P2P requests and failures here
	/// once RegisterP2PSessionHandler has been called in InitializeAsync.
	/// </summary>
	internal sealed class SteamSession : SessionBase, ISteamP2PHandler
		{
		// ISteamP2PHandler
		event Action<SteamId> ISteamP2PHandler.OnP2PSessionEnded
			{
			// The explicit interface event forwards to the private event, so subscribers that hold
			// only the interface receive what EndP2PSession raises.
			add { OnP2PSessionEnded += value; }
			remove { OnP2PSessionEnded -= value; }
			}

		/// <summary>
		/// Raised only after CloseP2PSessionWithUser reports success.
		/// </summary>
		private event Action<SteamId> OnP2PSessionEnded;

		///////////////////////////////////////////////////////////////////////////////
		////  ISession IMPLEMENTATION
		////

		///////////////////////////////////////////////////////////////////////////////
		protected override async System.Threading.Tasks.Task< NetworkSessionId? > GenerateSessionId()
			{
			// A null id means the lobby could not be created; that null is returned to the caller
			// unchanged.
			var id = await SteamLobbyHelper.CreateLobbyAsync( maxMembers );
			if( id != null )
				{
				// Access type can only be applied once the lobby exists.
				SteamLobbyHelper.SetLobbyAccessType( AccessType );
				}
			else
				{
				Log( "Failed to create Steam lobby during GenerateSessionId()" );
				}
			return id;
			}

		///////////////////////////////////////////////////////////////////////////////
		protected override async System.Threading.Tasks.Task< bool > InitializeAsync()
			{
			// OnMemberDisconnected shares the leave handler. OnSessionDestroyed removes each of
			// these subscriptions, and a second InitializeAsync without it would make each handler
			// run twice.
			SteamLobbyHelper.OnMemberJoined += OnSteamLobbyMemberJoined;
			SteamLobbyHelper.OnMemberLeft += OnSteamLobbyMemberLeft;
			SteamLobbyHelper.OnMemberDisconnected += OnSteamLobbyMemberLeft;
			SteamLobbyHelper.OnMemberKicked += OnSteamLobbyMemberKicked;
			SteamLobbyHelper.OnOwnerChanged += OnSteamLobbyOwnerChanged;
			SteamLobbyHelper.OnMigrationStarted += OnSteamLobbyMigrationStarted;
			SteamLobbyHelper.OnMigrationComplete += OnSteamLobbyMigrationComplete;

			// The as cast yields null if the running service is not a SteamService.
			var service = ServiceBase.Instance as SteamService;
			service.RegisterP2PSessionHandler( this );

			// Members already in the lobby, the local user included, are connected here, while
			// later arrivals come through OnMemberJoined. Each id is cast SteamId to ulong to
			// NetworkUserId.
			if( SteamLobbyHelper.InLobby )
				{
				var members = SteamLobbyHelper.GetLobbyMembers();
				for( int i = 0; i < members.Count; i++ )
					{
					var member = members[ i ];
					ConnectMember( ( NetworkUserId ) ( ulong ) member.Id );
					}
				}

			// The lobby's limit overwrites maxMembers whether or not a lobby was joined.
			maxMembers = SteamLobbyHelper.GetLobbyMaxMembers();

			return true;
			}

		///////////////////////////////////////////////////////////////////////////////
		protected override async System.Threading.Tasks.Task< bool > MigrateUsersAsync( NetworkSessionId newSessionId )
			{
			// SetMigrationTarget runs on the thread pool and its bool is awaited.
			return await System.Threading.Tasks.Task.Run( () =>
				{
				return SteamLobbyHelper.SetMigrationTarget( newSessionId );
				} );
			}

		///////////////////////////////////////////////////////////////////////////////
		protected override void OnSessionDestroyed()
			{
			// P2P sessions are closed while the member list is still readable; EndP2PSession skips
			// the local user.
			var members = SteamLobbyHelper.GetLobbyMembers();
			for( int i = 0; i < members.Count; i++ )
				{
				var member = members[ i ];
				EndP2PSession( member.Id );
				}

			// Leaves the lobby, then removes every subscription added in InitializeAsync.
			SteamLobbyHelper.LeaveLobby();
			SteamLobbyHelper.OnMemberJoined -= OnSteamLobbyMemberJoined;
			SteamLobbyHelper.OnMemberLeft -= OnSteamLobbyMemberLeft;
			SteamLobbyHelper.OnMemberDisconnected -= OnSteamLobbyMemberLeft;
			SteamLobbyHelper.OnMemberKicked -= OnSteamLobbyMemberKicked;
			SteamLobbyHelper.OnOwnerChanged -= OnSteamLobbyOwnerChanged;
			SteamLobbyHelper.OnMigrationStarted -= OnSteamLobbyMigrationStarted;
			SteamLobbyHelper.OnMigrationComplete -= OnSteamLobbyMigrationComplete;
			}

		///////////////////////////////////////////////////////////////////////////////
		protected override void OnMemberDisconnected( NetworkUserId memberId, DisconnectReason reason )
			{
			// Only timeouts of remote users are reported; other reasons and the local user's own
			// timeout do nothing.
			if( reason == DisconnectReason.TimedOut )
				{
				if( memberId != Network.Service.UserId )
					{
					// Becomes "NONE" when Steam reports no beta branch.
					string betaName = SteamApps.CurrentBetaName ?? "NONE";
					if( Application.isEditor )
						betaName = "UNITYEDITOR";

					// An analytics failure is logged and does not propagate into the disconnect
					// flow.
					try
						{
						AnalyticsService.Instance.CustomData( "Networking_SteamUser_TimedOut", new Dictionary< string, object >(){
							{ "GameVersion", Application.version },
							{ "UnityVersion", Application.unityVersion },
							{ "SteamIpCountry", SteamUtils.IpCountry },
							{ "SteamRelayNetworkStatus", SteamNetworkingUtils.Status },
							{ "SteamBetaBranch", betaName }, // NONE if on default branch, UNITYEDITOR if playing through editor
							{ "IsSteamChinaLauncher", SteamUtils.IsSteamChinaLauncher },
							} );
						}
					catch( Exception e )
						{
						Debug.LogError( e );
						}
					}
				}
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override void SetAccessType( SessionAccess access )
			{
			// The base records the value in all cases, but the lobby is updated only by the host
			// while in a lobby.
			base.SetAccessType( access );

			if( IsHost && SteamLobbyHelper.InLobby )
				SteamLobbyHelper.SetLobbyAccessType( access );
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override void SetMaxMembers( int max )
			{
			base.SetMaxMembers( max );

			if( IsHost && SteamLobbyHelper.InLobby )
				SteamLobbyHelper.SetLobbyMaxMembers( max );
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override void SetPublicData( string key, int value )
			{
			// Public data goes straight to lobby data, with no host or lobby check.
			SteamLobbyHelper.SetLobbyData< int >( key, value );
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override int GetPublicData( string key )
			{
			return SteamLobbyHelper.GetLobbyData< int >( key );
			}

		#region Invites & Kicking

		///////////////////////////////////////////////////////////////////////////////
		internal override void Invite( NetworkUserId userId )
			{
			// NetworkUserId converts to SteamId through ulong, the reverse of the conversion used
			// for lobby events.
			SteamLobbyHelper.InviteToLobby( ( SteamId ) ( ulong ) userId );
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override void InviteViaServiceOverlay()
			{
			SteamLobbyHelper.InviteToLobbyViaSteamOverlay();
			}

		///////////////////////////////////////////////////////////////////////////////
		internal override void KickMember( NetworkUserId userId, string reason )
			{
			SteamLobbyHelper.KickFromLobby( ( SteamId ) ( ulong ) userId, reason );
			}

		#endregion		

		#region Steam Message Handlers

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyMemberJoined( SteamId memberId )
			{
			ConnectMember( ( NetworkUserId ) ( ulong ) memberId );
			}

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyMemberLeft( SteamId memberId )
			{
			// Left and disconnected members alike are closed over P2P first and then disconnected
			// with ManualDisconnection.
			EndP2PSession( memberId );

			DisconnectMember( ( NetworkUserId ) ( ulong ) memberId, DisconnectReason.ManualDisconnection );

			}

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyMemberKicked( SteamId memberId )
			{
			var localSteamId = SteamClient.SteamId;
			// Raw ulong values are compared. A kick of any other member does nothing here.
			if( ( ulong ) memberId == ( ulong ) localSteamId )
				{
				// I've been kicked!
				// leave session
				Network.Session.End();
				}
			}

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyOwnerChanged( SteamId newOwner )
			{
			// The new lobby owner becomes the session host.
			SetHost( new NetworkUserId( ( ulong ) newOwner ) );
			}

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyMigrationStarted( NetworkSessionId newSessionId )
			{
			}

		///////////////////////////////////////////////////////////////////////////////
		private void OnSteamLobbyMigrationComplete( bool success )
			{
			}

		#endregion

		///////////////////////////////////////////////////////////////////////////
		private void EndP2PSession( SteamId steamId )
			{
			// Closing is skipped when the Steam client is not valid or the id is the local user's.
			if( SteamClient.IsValid == false )
				{
				return;
				}
			else if( ( ulong ) steamId == ( ulong ) SteamClient.SteamId )
				{
				return;
				}

			// Only a successful close raises OnP2PSessionEnded; a failure is logged only.
			bool success = SteamNetworking.CloseP2PSessionWithUser( steamId );

			string username = Network.Service.GetUsernameById( ( NetworkUserId ) ( ulong ) steamId );
			Log( "Attempted to close Steam P2P session with user (" + username + "). Result: " + ( success ? "SUCCESS" : "FAILED." ) );

			if( success )
				{
				// notify service to update its records
				OnP2PSessionEnded?.Invoke( steamId );
				}
			}

		///////////////////////////////////////////////////////////////////////////
		void ISteamP2PHandler.HandleP2PRequest( SteamId steamId, out bool accepted )
			{
			// Defaults to rejecting, so only members of the current lobby get a P2P session. A
			// stranger's request logs DENIED.
			accepted = false;
			
			string debugLog = "Received P2P session request from Steam user (id: " + steamId.Value + "): ";

			if( SteamLobbyHelper.LobbyContainsSteamUser( steamId ) )
				{
				accepted = true;
				debugLog += "ACCEPTED";
				}
			else
				{
				debugLog += "DENIED! Steam user is NOT in our lobby!";
				accepted = false;
				}

			Log( debugLog );
			
			}

		///////////////////////////////////////////////////////////////////////////////
		void ISteamP2PHandler.HandleP2PConnectionFailed( SteamId steamId, P2PSessionError error )
			{
			// Only the error is logged; the session state and the member are left unchanged.
			Log( string.Format( "ERROR! Steam P2P connection failed to connect to user - {0}", error ) );
			}
		}
	}
