/*
 * Prints the Id of each talent in TalentRegistry.All, one per line, in registry order. Unlike the
 * other commands, it does not need a local player.
 */
using System.Collections.Generic;
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentListCommand : ConsoleCommand
    {
        public override string Name => "talent_list";
        public override string Help => "List all registered talents: talent_list";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            foreach (var talent in TalentRegistry.All)
                Console.instance.Print(talent.Id);
        }
    }
}
