/*
 * Starts the service on a fresh database and checks that it answers from its site data.
 * PalletQueryinventory returns 1. A taskType 204 inbound at R01-003-041-001-01 creates a
 * PalletInbound task with a positive number, whose type-9 target location goes to PalletLock.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartedServiceAnswersFromSiteDataAndAddsAPalletInboundTask()
        {
            using var host = new WmsHost();

            Assert.Equal(1, host.Post("PalletQueryinventory").GetProperty("data").GetInt32());

            var reply = host.Post("GenerateInboundTask?stationCode=R01-003-041-001-01&taskType=204&palletCode=P1");

            Assert.True(reply.GetProperty("status").GetBoolean());
            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal((int)TaskTypeEnum.PalletInbound, task.TaskType);
            Assert.True(task.TaskNum > 0);
            var location = host.Location(task.TargetAddress);
            Assert.Equal(9, location.LocationType);
            Assert.Equal((int)LocationStatusEnum.PalletLock, location.LocationStatus);
        }
    }
}
