const { test } = require('node:test');
const assert = require('node:assert');
const { withGui } = require('./harness');

test('log shows a spinner, then the device log coloured by tag', () => withGui(['--device-type', 'imu'], '/', async page => {
  await page.waitForFunction(() => [...document.querySelectorAll('input')].some(i => i.value.startsWith('Free:')), null, { timeout: 30000 });
  await page.getByRole('link', { name: 'Log' }).click();
  await page.locator('[role=status] .spinner-grow').first().waitFor();
  await page.locator('.list-group-item').first().waitFor();
  assert.strictEqual(await page.locator('.spinner-grow').count(), 0);
  for (const [colour, tag] of [['success', '[info]'], ['primary', '[debug]'], ['light', '[-]']]) {
    const lines = await page.locator('.list-group-item-' + colour).allTextContents();
    assert.ok(lines.length > 0 && lines.every(l => l.includes(tag)), colour + ': ' + lines);
  }
  assert.ok((await page.locator('.list-group-item-success').allTextContents()).some(l => l.includes('] STATUS')));
}));

test('terminal, script and docs frame the device terminal, its notebook and the documentation', () => withGui([], '/', async (page, device) => {
  const frame = page.locator('iframe');
  await page.getByRole('link', { name: 'Terminal' }).click();
  assert.strictEqual(await frame.getAttribute('src'), 'http://127.0.0.1:4200/');
  await page.frameLocator('iframe').getByText('Device terminal').waitFor();
  await page.getByRole('link', { name: 'Script' }).click();
  const start = Date.now();
  await page.locator('.spinner-grow').waitFor();
  assert.strictEqual(await frame.getAttribute('src'), 'http://127.0.0.1:8888/lab?token=NOTEBOOK_TOKEN_PLACEHOLDER');
  await page.frameLocator('iframe').getByText('Device notebook').waitFor();
  await page.locator('.spinner-grow').waitFor({ state: 'detached' });
  assert.ok(Math.abs(Date.now() - start - 4000) < 1500, String(Date.now() - start));
  assert.match(device.log(), /notebook: GET \/lab\?token=NOTEBOOK_TOKEN_PLACEHOLDER/);
  await page.getByRole('link', { name: 'PDF' }).click();
  assert.strictEqual(await frame.getAttribute('src'), 'https://nimbo.example/docs2/welcome-to-nimbo-docs/');
}));

for (const [type, panel, other] of [['imu', 'Magnetometer', 'Human Position'], ['radar', 'Human Position', 'Magnetometer']])
  test(`/initdebug opens the ${type} panel for the ${type} type`, () => withGui(['--device-type', type], '/initdebug', async page => {
    await page.getByText(panel, { exact: true }).waitFor();
    assert.strictEqual(await page.getByText(other, { exact: true }).count(), 0);
  }));
