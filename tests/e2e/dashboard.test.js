const { test } = require('node:test');
const assert = require('node:assert');
const { startDevice, openGui } = require('./harness');

const form = ['IP address:', 'IP mask:', 'Gateway:', 'NTP / PTP server:', 'Time sync mode:', 'ROS name space:', 'ROS frame id:', 'ROS 2 domain id:', 'DDS mode:', 'ROS 2 distro:'];

async function until(check, ms = 20000) {
  for (const end = Date.now() + ms; !(await check()); await new Promise(r => setTimeout(r, 100)))
    if (Date.now() > end) throw new Error('timed out: ' + check);
}

// Opens the dashboard against a stand-in started with args and waits for the device's status.
async function dashboard(args, body, options) {
  const device = await startDevice(...args);
  const { browser, page, errors } = await openGui('/', options);
  const field = label => page.locator('.row.mb-3', { has: page.getByText(label, { exact: true }) }).locator('input, select');
  const ui = {
    page, device, field,
    values: () => Promise.all(form.map(l => field(l).inputValue())),
    filled: () => until(async () => await field('Serial number:').inputValue() !== ''),
    click: name => page.getByRole('button', { name, exact: true }).click(),
    toast: text => page.locator('.toast-body', { hasText: text }),
    sent: command => device.log().includes('manager: ' + command),
    commands: () => device.log().match(/manager: (?!STATUS\n).*/g),
  };
  try {
    if (args.length) await ui.filled();
    await body(ui);
    assert.deepStrictEqual(errors, []);
  } finally {
    await browser.close();
    await device.stop();
  }
}

// In a French browser: the device's figures keep their dot as decimal separator.
test('dashboard fills its form from the device; info fields and charts update', () => dashboard(['--device-type', 'gnx', '--interface-type', 'e2'], async ({ page, field, values }) => {
  assert.deepStrictEqual(await values(), ['127.0.0.1', '255.0.0.0', '127.0.0.1', '127.0.0.1', 'NTP', 'id001', 'base_link', '0', 'rmw_fastrtps_cpp', 'humble']);
  assert.deepStrictEqual(await field('ROS 2 distro:').locator('option').allTextContents(), ['humble', 'iron', 'jazzy']);
  assert.strictEqual(await field('Device type:').inputValue(), 'gnx-e2');
  assert.match(await field('Serial number:').inputValue(), /^SI-/);
  for (const l of ['SWU version:', 'Firmware version:', 'DCM version:']) assert.notStrictEqual(await field(l).inputValue(), '');
  await until(async () => await field('Time:').inputValue() !== '');
  const time = await field('Time:').inputValue();
  assert.match(await field('Uptime:').inputValue(), /\d\d:\d\d:\d\d/);
  assert.match(await field('Storage (GB):').inputValue(), /^Free: [\d.,\s]+, Used: [\d.,\s]+, All: [\d.,\s]+$/);
  assert.match(await field('Memory (%):').inputValue(), /^\d/);
  const points = () => page.evaluate(() => [...document.querySelectorAll('canvas')].map(c => Chart.getChart(c).data.datasets.map(d => d.data.length)).flat());
  const before = await points();
  assert.strictEqual(before.length, 4);
  await until(async () => await field('Time:').inputValue() !== time && (await points()).every((n, i) => n > before[i]));
}, { locale: 'fr-FR' }));

test('save config sends the edited fields, which come back in the next status; invalid entries fail, naming each, and send nothing', () => dashboard(['--device-type', 'imu'], async ({ page, device, field, values, filled, click, toast }) => {
  const serial = await field('Serial number:').inputValue();
  await field('IP mask:').fill('255.255.0.0');
  await field('ROS name space:').fill('robot2');
  await field('ROS frame id:').fill('tool0');
  await field('ROS 2 domain id:').fill('42');
  await field('Time sync mode:').selectOption('PTP');
  await field('DDS mode:').selectOption('rmw_cyclonedds_cpp');
  await field('ROS 2 distro:').selectOption('jazzy');
  await click('Save');
  await toast(/^Sent$/).waitFor();
  await until(() => device.log().includes('SAVECONFIG: mask 255.255.0.0; gateway 127.0.0.1; ntp 127.0.0.1; time sync PTP; name space robot2; frame id tool0; domain id 42; dds rmw_cyclonedds_cpp; distro jazzy\n'));
  await page.reload();
  await filled();
  assert.deepStrictEqual(await values(), ['127.0.0.1', '255.255.0.0', '127.0.0.1', '127.0.0.1', 'PTP', 'robot2', 'tool0', '42', 'rmw_cyclonedds_cpp', 'jazzy']);
  assert.strictEqual(await field('Serial number:').inputValue(), serial);

  await field('ROS frame id:').fill('base_');
  await field('IP address:').fill('300.1.1.1');
  await field('ROS 2 domain id:').fill('231');
  await field('ROS name space:').fill('1abc');
  const sent = device.log().split('SAVECONFIG').length;
  await click('Save');
  await toast('Failed').first().waitFor();
  await page.waitForTimeout(500);
  const failed = await toast('Failed').allTextContents();
  assert.strictEqual(failed.length, 1);
  for (const name of ['[name space]', '[frame id]', '[domain id]', 'IP address']) assert.ok(failed[0].includes(name), failed[0]);
  assert.strictEqual(device.log().split('SAVECONFIG').length, sent);
}));

test('save & reboot asks; no sends nothing; yes sends the config, counts down and reloads at the device address', () => dashboard(['--device-type', 'imu'], async ({ page, filled, click, sent, commands }) => {
  await page.clock.install();
  await page.reload();
  await filled();
  const dialog = page.locator('.modal-dialog', { hasText: 'must be restarted' });
  await click('Save & Reboot');
  await dialog.getByText('Cancel').click();
  await page.waitForTimeout(500);
  assert.strictEqual(commands(), null);
  await click('Save & Reboot');
  await dialog.getByText('OK').click();
  await page.getByText(/Please wait for 4\d seconds/).waitFor();
  await until(() => sent('SAVECONFIGREBOOT: mask 255.0.0.0'));
  const reload = page.waitForRequest(r => r.isNavigationRequest() && r.url() === 'http://127.0.0.1/');
  await page.clock.fastForward(40000);
  await page.getByText(/Please wait for [0-5] seconds/).waitFor();
  await page.clock.fastForward(6000);
  await reload;
}));

test('load defaults fills the form with the factory values and sends nothing', () => dashboard(['--device-type', 'imu'], async ({ page, field, values, click, commands }) => {
  await field('ROS name space:').fill('robot2');
  await field('DDS mode:').selectOption('rmw_cyclonedds_cpp');
  await click('Load defaults');
  await until(async () => await field('IP address:').inputValue() === '192.168.7.100');
  assert.deepStrictEqual(await values(), ['192.168.7.100', '255.255.255.0', '192.168.7.200', '192.168.7.200', 'NTP', 'id001', 'base_link', '0', 'rmw_fastrtps_cpp', 'humble']);
  await page.waitForTimeout(500);
  assert.strictEqual(commands(), null);
}));

test('parameter reset, DCM restart and reboot ask, then send and report; time resync sends RESYNC', () => dashboard(['--device-type', 'imu'], async ({ page, click, toast, sent }) => {
  await click('Time resync');
  await until(() => sent('RESYNC'));
  for (const [button, command, report] of [['ROS 2 parameter reset', 'DCMPARAM', 'Param Reset'], ['DCM restart', 'DCMRESET', 'DCM Restart'], ['Reboot', 'REBOOT', 'Reboot']]) {
    await click(button);
    await page.locator('.modal-dialog').getByText('OK').waitFor();
    assert.ok(!sent(command), command);
    await page.locator('.modal-dialog').getByText('OK').click();
    await toast(new RegExp('^' + report + '$')).waitFor();
    await until(() => sent(command));
  }
  await page.getByText('The device is restarting.').waitFor();
}));

test('a device with no type shows the wizard; saving sends WIZARD with the type and a time stamp, then shows that type', () => dashboard([], async ({ page, device, field, click }) => {
  await page.getByText('Device Setup: select the device type').waitFor();
  await page.getByLabel('Radar').check();
  const now = Date.now() / 1000;
  await click('Save');
  await until(() => /WIZARD: device type 'radar' serial \d+/.test(device.log()));
  const serial = +device.log().match(/WIZARD: device type 'radar' serial (\d+)/)[1];
  assert.ok(Math.abs(serial - now) < 60, String(serial));
  await until(async () => await field('Device type:').inputValue() === 'radar-e1-pro');
  assert.strictEqual(await field('Serial number:').inputValue(), String(serial));
}));
