/*
 * Resets the local player's talents through TalentResetService.Reset and reports it. When there is
 * no local player, it only prints a message.
 */
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentResetAllCommand : ConsoleCommand
    {
        public override string Name => "talent_resetall";
        public override string Help => "Reset all talents (debug): talent_resetall";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            TalentResetService.Reset(Player.m_localPlayer);
            Console.instance.Print("All talents reset.");
        }
    }
}
