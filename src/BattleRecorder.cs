/*
 * Records a battle between two named ships into a RecordData and returns it as JSON. The
 * constructor subscribes to module-destroyed events, which count the player's lost modules and the
 * enemy's destroyed modules and slot area. SetStartValues stores opening stats, GameEnd stores the
 * result and a ratio, and GetReplay serializes everything.
 */
using UI;
using UnityEngine;
using DataTypes;
using Newtonsoft.Json;

public class BattleRecorder
{
    private RecordData m_data = new RecordData();
    
    
    
    public BattleRecorder(string playerShip, string enemyShip)
    {
        EventManager.Attach<ModuleDestroyedEvent>(OnModuleDestroyed);
        m_data.playerShip = playerShip;
        m_data.enemyShip = enemyShip;
    }

    /// <summary>
    /// Without this call, the subscription made in the constructor keeps sending destroyed-module
    /// events to this recorder.
    /// </summary>
    public void DetachEventListeners()
    {
        EventManager.Detach<ModuleDestroyedEvent>(OnModuleDestroyed);
    }

    private void OnModuleDestroyed(ModuleDestroyedEvent e)
    {
        if(e.module.ship.Side == Side.Player)
        {
            m_data.modulesLost++;
        }
        else
        {
            // Slot area is the module's width times its height, so a 2x3 module adds 6.
            var moduleSlotSize = e.module.GetSize().x* e.module.GetSize().y;
            m_data.slotsDestroyed += moduleSlotSize;
            m_data.modulesKilled++;
        }
        
    }

    public void GameEnd(bool result)
    {
        m_data.result = result;
        // For example, 12 destroyed slots with tp 4 give 3. The tp value comes from
        // SetStartValues, so that call must come first.
        m_data.dr = m_data.slotsDestroyed / m_data.tp;
    }

    public string GetReplay()
    {
        return JsonConvert.SerializeObject(m_data);
    }

    public void SetStartValues(float pDPS, float eDPS, float pSpeed, float eSpeed, long pMass, long eMass, long pHp, long eHp, int tp)
    {
        m_data.playerDPS = pDPS;
        m_data.enemyDPS = eDPS;
        m_data.enemySpeed = eSpeed;
        m_data.playerSpeed = pSpeed;
        m_data.playerMass = pMass;
        m_data.enemyMass = eMass;
        m_data.playerHP = pHp;
        m_data.enemyHP = eHp;
        m_data.tp = tp;
    }
}
